/*
 * Draws a horizon ring of 100 points with radius 1024 in the local XZ plane, keeps it aligned with
 * the navigator, and fades it in or out as drawing conditions change.
 */
using System;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.StarWalk;

public class HorizonLine : StaticLine
{
    public float alpha = 1;
    private TOD_Sky _sky;

    protected override void Awake()
    {
        base.Awake();
        int radius = 1024;
        const int Count = 100;
        var points = new Vector3[Count];

        for (int i = 0; i != Count; i++)
        {
            double angle = i*2*Math.PI/Count;
            points[i].x = (float)(Math.Cos(angle) * radius);
            points[i].z = (float)(Math.Sin(angle) * radius);
        }
        GenerateMesh(points);
        // Requires a GameObject named Sky Dome carrying TOD_Sky; if none exists, GetComponent is
        // called on null and throws.
        _sky = GameObject.Find("Sky Dome").GetComponent<TOD_Sky>();
    }

    void Update()
    {
        meshRenderer.material.SetFloat("_LineWidth", lineWidth);
        // Alpha moves toward 1 or 0 at 1/0.3 per second, so a full fade takes 0.3 s. For example,
        // one 0.1 s frame of hiding takes alpha from 1 to about 0.67.
        alpha = Mathf.Clamp01(alpha+Time.deltaTime*Speed);
        Color clr = (States.IsNightMode ? Color.red : Color.white) * (infoFade ?? InfoState.infoFade * InfoState.infoFade);
        clr.a *= alpha;
        meshRenderer.material.SetColor("_Color", clr);
        transform.rotation = (Quaternion)SkyCore.navigator.LookRotation();
        transform.position = (Vector3)SkyCoreBase.NavigatorPosition;
    }

    float Speed
    {
        get { return (NeedToDraw ? 1.0f : -1.0f)/AnimationDuration; }
    }

    float AnimationDuration
    {
        get { return 0.3f; }
    }

    bool NeedToDraw
    {
        // The ring is shown when atmosphere, horizon and water are all off, or when no info
        // animation runs and the sky's ZoomAlpha is under 0.1.
        get { return (!States.Atmosphere.IsOn && !States.Horizon.IsOn && !States.Water.IsOn) || (!InfoState.IsAnimating && _sky.ZoomAlpha < 0.1f); }
    }
}
