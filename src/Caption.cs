/*
 * A text label tied to a SkyObject and anchored at its minimum sides on both axes. InfoCaptions
 * sets its BorderMin and fades it through alpha and dstAlpha. Layout turns BorderMin into a local
 * position measured from the screen centre, and Contains hit-tests the label.
 */
using UnityEngine;
using MathLib = Evrerel.MathLib.MathEx;
using Evrerel.Sky;
using System;
using Evrerel.Interface;

public class Caption : SpriteText
{
    public Vector3 center;
    public SkyObject captionedObject;
    public float screenPosAlphaMultiplier;

    public Vector2 halfArea;
    public float dstAlpha;

    public override void Awake()
    {
        base.Awake();

        Anchor[0] = Control.anchor.MIN_SIDE;
        Anchor[1] = Control.anchor.MIN_SIDE;

        base.Awake();
    }

    public override void Layout(Control parent)
    {
        var a = alpha;
        // Layout is skipped while the label is fully transparent. When alpha first reaches 0, one
        // more pass runs and stores finalAlpha = 0.
        if (finalAlpha == 0 && a == 0)
            return;

        finalAlpha = a;

        int scalableToken = 1;

        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        Vector2 parentPos = Vector2.zero;

        finalScaleType = Math.Min(1, Math.Max(0, (int)relativeScale + scalableToken));

        size = DesignSize * PixelScale;

        // Example: screen 1000x800, PixelScale 1, DesignSize 100x20 and BorderMin (200,300) give
        // xy = (-500+50+200, -400+10+300) = (-250,-90), the label centre's offset from the screen
        // centre.
        Vector2 xy = new Vector2();
        xy = -screenSize / 2;

        xy += size / 2;
        xy += (BorderMin) * PixelScale;

        position = parentPos + xy;

        Vector3 pos = new Vector3(position.x, position.y, transform.localPosition.z);
        if (local_position != pos)
        {
            local_position = pos;
            transform.localPosition = pos;
        }

        OnLayout();
    }

    public bool Contains(Vector2 pos)
    {
        // Only a caption whose target alpha is exactly 1 can be hit. The hit rectangle is padded
        // by 5*PixelScale on every side.
        if(this.Alpha != 1)
            return false;

        float gap = PixelScale * 5;
        float w = get_size(false).x;
        float h = get_size(false).y;
        Rect r = new Rect(get_position().x - w * 0.5f - gap, get_position().y - h * 0.5f - gap, w + gap*2, h + gap*2);

        if(r.Contains(pos))
        {
            Debug.Log(this.Text + " hit");
            return true;
        }

        return false;
    }

    public float Alpha
    {
        get { return dstAlpha; }
        set
        {
            alpha = value;
            dstAlpha = value;
        }
    }

    public Vector2 HalfCaptionArea
    {
        get { return DesignSize * 0.6f; }
    }
}
