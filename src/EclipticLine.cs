/*
 * Builds a line of points along the ecliptic on a sphere of radius 1024 once in Awake, then each
 * frame tints it and fades it in only when the ecliptic is switched on and the viewer's Scale is
 * small. CalcCoords turns ecliptic angles into right ascension in hours and declination in
 * degrees, and Awake converts these back to radians for SkyUtils.Polar.
 */
using System;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.StarWalk;

public class EclipticLine : StaticLine
{
    public int eclipticPoints;
    
    struct Vector2D
    {
        public double x,y;
    }

    //useful solver for converting from ecliptic system to equatorial system
    private Vector2D CalcCoords(double Lambda, double Beta, double Epsilon)
    {
        //convert angles to radians
        Lambda *= Math.PI / 180.0;
        Beta *= Math.PI / 180.0;
        Epsilon *= Math.PI / 180.0;
		Vector2D ret;
		// Right ascension from atan2 lies in -12..12 hours, and negatives are shifted into 0..24.
		// With Beta and Epsilon both 0, as Awake passes them, Lambda 90 gives atan2(1, 0) = π/2,
		// which is 6 hours, with declination 0.
		ret.x = RadiansToHours(Math.Atan2(Math.Sin(Lambda) * Math.Cos(Epsilon) - Math.Tan(Beta)*Math.Sin(Epsilon),Math.Cos(Lambda)));
		if (ret.x < 0) ret.x += 24;
		ret.y = (180.0 / Math.PI * Math.Asin(Math.Sin(Beta) * Math.Cos(Epsilon) + Math.Cos(Beta) * Math.Sin(Epsilon) * Math.Sin(Lambda)));
        return ret;
    }
 
    static private double RadiansToHours(double Radians)
    {
        return Radians * (12.0 / Math.PI);
    }

    protected override void Awake()
    {
        base.Awake();
        int radius = 1024;

        Vector2D v = CalcCoords(0, 0, 0);
        var points = new Vector3[eclipticPoints];
        for (int i = 0; i != eclipticPoints; i++) 
        {
            // Dividing by eclipticPoints + 1 spaces the longitudes evenly but short of 360: with 3
            // points they are 0, 90 and 180 degrees.
            v = CalcCoords(360d * i / (eclipticPoints + 1), 0, 0);
            Vector3 v3 = (Vector3)SkyUtils.Polar(v.x * (Math.PI / 12.0), v.y * (Math.PI / 180.0)) * radius;
            points[i] = v3;
        }
        GenerateMesh(points);
    }

    float ScaleAlpha
    {
        get
        {
            // Scale 0.25 gives (0.4 × 1.5)^4 ≈ 0.13. Scale 0.35 gives 0.45^4 ≈ 0.04, which drops
            // to 0, so the line disappears instead of lingering faint.
            float alpha = Mathf.Clamp01((0.65f - SkyCore.skyViewer.Scale)*1.5f);
            alpha *= alpha;
            alpha *= alpha;
            return alpha < 0.05f ? 0 : alpha;
        } 
    }
    
    protected virtual void Update()
    {
        meshRenderer.material.SetFloat("_LineWidth", lineWidth * Utils.PixelScale(1));
        // Multiplying a Color scales its alpha as well. Without an infoFade override, the global
        // fade is applied squared.
        Color color = (States.IsNightMode ? Color.red : Color.white) * (infoFade ?? InfoState.infoFade*InfoState.infoFade);
        color.a *= States.ShowEcliptic ? ScaleAlpha : 0;
        meshRenderer.material.SetColor("_Color", color);
    }
}
