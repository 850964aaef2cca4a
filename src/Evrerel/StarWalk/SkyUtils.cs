/*
 * Static geometry and colour helpers for the sky view. RaDecToWorld turns ra in hours and dec in
 * degrees into a world direction by applying the conjugate of
 * AstroConstants.J2000EquatorFrameRotD, and WorldToRaDec applies that rotation itself to go the
 * other way. Azimuth, Altitude and Longitude give a direction's angles in degrees, in a frame
 * taken from a Navigator or from an up vector. The pixel helpers convert between a radius at some
 * distance and its size on screen, and the colour helpers map a bv value or an HSV triple to a
 * Unity Color.
 */
using System;
using UnityEngine;

using Evrerel;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
public static class SkyUtils
{
	public const float ALTITUDE = 6300.0f; // in km
	public const short  FACTOR  = 16384;

    /// <summary>
    /// Limits for the two ramps below: GetSmallScaleKoef rises from scale 0 to MAX_SCALE, and
    /// GetBigScaleKoef rises from MAX_SCALE to LARGE_SCALE.
    /// </summary>
    public const float MAX_SCALE = 4f;
    public const float LARGE_SCALE = 6f;

	/// <summary>
	/// Computed once, when the class is initialised, so each RaDecToWorld call needs only its trig
	/// and one rotation.
	/// </summary>
	static QuaternionD ConjugateJ2000EquatorFrameRot = QuaternionD.Conjugate(AstroConstants.J2000EquatorFrameRotD);
	/// <summary>
	/// Scratch vectors reused by RaDecToWorld and WorldToRaDec; each call overwrites them instead
	/// of allocating.
	/// </summary>
	static Vector3D raDecToWorldVector = Vector3D.zero;
	static Vector2 worldToRaDecVector = Vector2.zero;



	/// <summary>
	/// Builds a unit vector from angles in radians: y is sin(theta), and the xz part turns with
	/// alpha. For example, alpha 0 and theta 0 give (0, 0, 1); alpha π/2 and theta 0 give (−1, 0,
	/// 0); theta π/2 gives (0, 1, 0) for any alpha.
	/// </summary>
	public static Vector3D Polar(double alpha, double theta) // *****alpha - longitude, theta - latitude
	{
		double sinTh = System.Math.Sin(theta);
		double cosTh = System.Math.Cos(theta);
		double sinA = System.Math.Sin(alpha);
		double cosA = System.Math.Cos(alpha);
		
		Vector3D r = new Vector3D(cosTh * -sinA, sinTh, cosTh * cosA);
		return r;
	}

    /// <summary>
    /// One hour of ra is π/12 radians, so 24 hours make a full 2π turn; Rad2Hour is the reciprocal
    /// and converts back.
    /// </summary>
    public const float Hour2Rad = (float)Math.PI / 12.0f;

    public const float Rad2Hour = 1 / Hour2Rad;

    /// <summary>
    /// A linear ramp clamped to [0, 1]: 0 at scale 4 or below and 1 at 6 or above. For example,
    /// scale 5 gives (5 − 4) / 2 = 0.5.
    /// </summary>
    public static float GetBigScaleKoef(float scale)
    {
        return Mathf.Clamp01((scale - MAX_SCALE) / (LARGE_SCALE - MAX_SCALE));
    }

    /// <summary>
    /// A clamped ramp from 0 at scale 0 to 1 at MAX_SCALE; scale 2 gives 0.5, and any negative
    /// scale gives 0.
    /// </summary>
    public static float GetSmallScaleKoef(float scale)
    {
        return Mathf.Clamp01(scale / MAX_SCALE);
    }

	/// <summary>
	/// alpha is ra/24 of a full turn, and theta is the angle down from the +y pole (dec 90 gives 0,
	/// dec 0 gives π/2). The vector (−cos alpha·sin theta, cos theta, −sin alpha·sin theta) is then
	/// rotated into world space. Before rotation, ra 0 with dec 0 gives (−1, 0, 0), and ra 6 with
	/// dec 0 gives (0, 0, −1).
	/// </summary>
	public static Vector3D RaDecToWorld(float ra, float dec) // *****ra - hours, dec - degrees
	{
		double alpha = ra / 24.0 * System.Math.PI * 2.0;
		double theta = (1.0 - dec / 90.0) * System.Math.PI / 2.0;
		
		// sinTh and cosTh hold the sine and cosine of alpha, and sinA and cosA hold those of
		// theta; the component formulas below rely on that pairing.
		double sinTh = System.Math.Sin(alpha);
		double cosTh = System.Math.Cos(alpha);
		double sinA = System.Math.Sin(theta);
		double cosA = System.Math.Cos(theta);
		
        raDecToWorldVector.x = -cosTh * sinA;
        raDecToWorldVector.y = cosA;
        raDecToWorldVector.z = -sinTh * sinA;

        // The conjugate rotation is the one computed once in ConjugateJ2000EquatorFrameRot;
        // WorldToRaDec applies the unconjugated J2000EquatorFrameRotD.
        return ConjugateJ2000EquatorFrameRot * raDecToWorldVector;
	}
	
	/// <summary>
	/// Returns (ra in hours, dec in degrees). ra comes from the x and z components and dec from the
	/// angle to +y. Only atan2 of ratios is used, so scaling the input by a positive factor leaves
	/// the result unchanged.
	/// </summary>
	public static Vector2 WorldToRaDec(Vector3D position)
	{
        position = AstroConstants.J2000EquatorFrameRotD * position;
        
        // atan2(−x, −z) − π/2 lies in (−3π/2, π/2], and adding 2π to negative values brings ra
        // into [0, 2π). For a vector built by RaDecToWorld with alpha in (0, 2π), this gives 2π −
        // alpha.
        double ra = System.Math.Atan2(-position.x, -position.z) - System.Math.PI / 2.0;
		if (ra < 0.0)
			ra += System.Math.PI * 2.0;
		
		// This is the angle between the vector and +y, in [0, π]. For any positive angle, dec
		// becomes π/2 minus that angle, so π/2 maps to 0 and π maps to −π/2.
		double dec = System.Math.Atan2(System.Math.Sqrt(position.x * position.x + position.z * position.z), position.y);
		if (dec > 0.0)
			dec = System.Math.PI / 2.0 - dec;
		else
			dec = -System.Math.PI / 2.0 - dec;
        // 24 − ra·12/π turns the [0, 2π) angle into hours in (0, 24]. For example, an angle of
        // 3π/2 gives 6, and an angle of 0 gives 24.
        worldToRaDecVector.x = (float)(24.0 - ra / Math.PI * 12.0);
        worldToRaDecVector.y = (float)(dec * 180.0 / Math.PI);

		// Vector2 is a struct, so the caller receives a copy that later calls do not change.
		return worldToRaDecVector;
	}

	/// <summary>
	/// Applies the inverse of navigator.LookRotation() and returns the angle in the local xz plane
	/// in degrees, within (−180, 180]: 0 along local +z and +90 along local +x. The y component
	/// does not affect the result.
	/// </summary>
	public static double Azimuth(Vector3D position, Navigator navigator)
	{
		QuaternionD lookRot = navigator.LookRotation();
        Vector3D p = QuaternionD.Inverse(lookRot) * position;

		return System.Math.Atan2(p.x, p.z) * (180.0d/System.Math.PI);
	}
	
	/// <summary>
	/// The result of Vector3D.Angle is converted with 180/π, so it is treated as radians. An angle
	/// of 0 to up gives 90, a right angle gives 0, and the opposite direction gives −90.
	/// </summary>
	public static double Altitude(Vector3D position, Vector3D up)
	{
		
		return 90.0d - Vector3D.Angle(position, up) * (180.0d/System.Math.PI); ;
	}
	
	/// <summary>
	/// Undoes the rotation navigator.PlanetLocalRotation returns for navigator.JD, then measures
	/// the xz angle in degrees from +x toward +z. The atan2 arguments are in the opposite order to
	/// Azimuth, which measures from +z.
	/// </summary>
	public static double Longitude(Vector3D position, Navigator navigator)
	{
        QuaternionD baseToGround = navigator.PlanetLocalRotation(navigator.JD);
        Vector3D p = QuaternionD.Inverse(baseToGround) * position;
		return System.Math.Atan2(p.z, p.x) * (180.0d/System.Math.PI);
	}

	

    /// <summary>
    /// The ratio radius/distance is scaled by cameraHeight/cameraTan. For example, height 1000, tan
    /// 0.5, radius 1 and distance 100 give 1000 · 0.01 / 0.5 = 20. A distance of zero gives an
    /// infinite or NaN result.
    /// </summary>
    public static float PixelSizeByRadius(double cameraHeight, double cameraTan, double radius, double distance)
    {
        var rel = radius / distance;
        var perc = cameraHeight * rel / cameraTan;
        return (float)perc;
    }

    /// <summary>
    /// The inverse of PixelSizeByRadius: cameraTan · pixelSize / cameraHeight gives the ratio, and
    /// multiplying by distance gives the radius. Running the example above backwards, 0.5 · 20 /
    /// 1000 · 100 returns 1.
    /// </summary>
    public static float RadiusByPixelSize(float cameraHeight, double cameraTan, double distance, double pixelSize)
    {
        var perc = cameraTan * pixelSize / cameraHeight;
        var rad = perc * distance;
        return (float)rad;
    }

    /// <summary>
    /// Projects the direction with MathEx.WorldToScreenCenteredPoint and rejects it when z is 0 or
    /// less. The x and y tests treat the result as pixel offsets from the screen centre and accept
    /// points up to half of pixelSize past each edge. For example, on a screen 1000 wide with
    /// pixelSize 20, |x| must be under 510.
    /// </summary>
    public static bool IsVisible(Vector3D direction, QuaternionD rotation, double tan, double pixelSize)
    {
        var screenPos = MathEx.WorldToScreenCenteredPoint(direction, rotation, tan);

        if (screenPos.z <= 0.0)
        {
            return false;
        }

        var distMax = pixelSize / 2.0;
        return Math.Abs(screenPos.x) - Screen.width / 2.0 < distMax && Math.Abs(screenPos.y) - Screen.height / 2.0 < distMax;
    }

#region COLORS

    /// <summary>
    /// Holds 128 colours, one per index from ColorIndexFromBV; the table needs at least 128 entries
    /// because that index can reach 127.
    /// </summary>
    private static Color[] ColorTableBV = new Color[]
    {
        new Color(0.602745f, 0.713725f, 1f, 1f),
new Color(0.604902f, 0.715294f, 1f, 1f),
new Color(0.607059f, 0.716863f, 1f, 1f),
new Color(0.609215f, 0.718431f, 1f, 1f),
new Color(0.611372f, 0.72f, 1f, 1f),
new Color(0.613529f, 0.721569f, 1f, 1f),
new Color(0.63549f, 0.737255f, 1f, 1f),
new Color(0.651059f, 0.749673f, 1f, 1f),
new Color(0.666627f, 0.762092f, 1f, 1f),
new Color(0.682196f, 0.77451f, 1f, 1f),
new Color(0.697764f, 0.786929f, 1f, 1f),
new Color(0.713333f, 0.799347f, 1f, 1f),
new Color(0.730306f, 0.811242f, 1f, 1f),
new Color(0.747278f, 0.823138f, 1f, 1f),
new Color(0.764251f, 0.835033f, 1f, 1f),
new Color(0.781223f, 0.846929f, 1f, 1f),
new Color(0.798196f, 0.858824f, 1f, 1f),
new Color(0.812282f, 0.868236f, 1f, 1f),
new Color(0.826368f, 0.877647f, 1f, 1f),
new Color(0.840455f, 0.887059f, 1f, 1f),
new Color(0.854541f, 0.89647f, 1f, 1f),
new Color(0.868627f, 0.905882f, 1f, 1f),
new Color(0.884627f, 0.916862f, 1f, 1f),
new Color(0.900627f, 0.927843f, 1f, 1f),
new Color(0.916627f, 0.938823f, 1f, 1f),
new Color(0.932627f, 0.949804f, 1f, 1f),
new Color(0.948627f, 0.960784f, 1f, 1f),
new Color(0.964444f, 0.972549f, 1f, 1f),
new Color(0.980261f, 0.984313f, 1f, 1f),
new Color(0.996078f, 0.996078f, 1f, 1f),
new Color(1f, 1f, 1f, 1f),
new Color(1f, 0.999643f, 0.999287f, 1f),
new Color(1f, 0.999287f, 0.998574f, 1f),
new Color(1f, 0.99893f, 0.997861f, 1f),
new Color(1f, 0.998574f, 0.997148f, 1f),
new Color(1f, 0.998217f, 0.996435f, 1f),
new Color(1f, 0.997861f, 0.995722f, 1f),
new Color(1f, 0.997504f, 0.995009f, 1f),
new Color(1f, 0.997148f, 0.994296f, 1f),
new Color(1f, 0.996791f, 0.993583f, 1f),
new Color(1f, 0.996435f, 0.99287f, 1f),
new Color(1f, 0.996078f, 0.992157f, 1f),
new Color(1f, 0.99114f, 0.981554f, 1f),
new Color(1f, 0.986201f, 0.970951f, 1f),
new Color(1f, 0.981263f, 0.960349f, 1f),
new Color(1f, 0.976325f, 0.949746f, 1f),
new Color(1f, 0.971387f, 0.939143f, 1f),
new Color(1f, 0.966448f, 0.92854f, 1f),
new Color(1f, 0.96151f, 0.917938f, 1f),
new Color(1f, 0.956572f, 0.907335f, 1f),
new Color(1f, 0.951634f, 0.896732f, 1f),
new Color(1f, 0.946695f, 0.886129f, 1f),
new Color(1f, 0.941757f, 0.875526f, 1f),
new Color(1f, 0.936819f, 0.864924f, 1f),
new Color(1f, 0.931881f, 0.854321f, 1f),
new Color(1f, 0.926942f, 0.843718f, 1f),
new Color(1f, 0.922004f, 0.833115f, 1f),
new Color(1f, 0.917066f, 0.822513f, 1f),
new Color(1f, 0.912128f, 0.81191f, 1f),
new Color(1f, 0.907189f, 0.801307f, 1f),
new Color(1f, 0.902251f, 0.790704f, 1f),
new Color(1f, 0.897313f, 0.780101f, 1f),
new Color(1f, 0.892375f, 0.769499f, 1f),
new Color(1f, 0.887436f, 0.758896f, 1f),
new Color(1f, 0.882498f, 0.748293f, 1f),
new Color(1f, 0.87756f, 0.73769f, 1f),
new Color(1f, 0.872622f, 0.727088f, 1f),
new Color(1f, 0.867683f, 0.716485f, 1f),
new Color(1f, 0.862745f, 0.705882f, 1f),
new Color(1f, 0.858617f, 0.695975f, 1f),
new Color(1f, 0.85449f, 0.686068f, 1f),
new Color(1f, 0.850362f, 0.676161f, 1f),
new Color(1f, 0.846234f, 0.666254f, 1f),
new Color(1f, 0.842107f, 0.656346f, 1f),
new Color(1f, 0.837979f, 0.646439f, 1f),
new Color(1f, 0.833851f, 0.636532f, 1f),
new Color(1f, 0.829724f, 0.626625f, 1f),
new Color(1f, 0.825596f, 0.616718f, 1f),
new Color(1f, 0.821468f, 0.606811f, 1f),
new Color(1f, 0.81734f, 0.596904f, 1f),
new Color(1f, 0.813213f, 0.586997f, 1f),
new Color(1f, 0.809085f, 0.57709f, 1f),
new Color(1f, 0.804957f, 0.567183f, 1f),
new Color(1f, 0.80083f, 0.557275f, 1f),
new Color(1f, 0.796702f, 0.547368f, 1f),
new Color(1f, 0.792574f, 0.537461f, 1f),
new Color(1f, 0.788447f, 0.527554f, 1f),
new Color(1f, 0.784319f, 0.517647f, 1f),

new Color(1f, 0.784025f, 0.520882f, 1f),
new Color(1f, 0.783731f, 0.524118f, 1f),
new Color(1f, 0.783436f, 0.527353f, 1f),
new Color(1f, 0.783142f, 0.530588f, 1f),
new Color(1f, 0.782848f, 0.533824f, 1f),
new Color(1f, 0.782554f, 0.537059f, 1f),
new Color(1f, 0.782259f, 0.540294f, 1f),
new Color(1f, 0.781965f, 0.543529f, 1f),
new Color(1f, 0.781671f, 0.546765f, 1f),
new Color(1f, 0.781377f, 0.55f, 1f),
new Color(1f, 0.781082f, 0.553235f, 1f),
new Color(1f, 0.780788f, 0.556471f, 1f),
new Color(1f, 0.780494f, 0.559706f, 1f),
new Color(1f, 0.7802f, 0.562941f, 1f),
new Color(1f, 0.779905f, 0.566177f, 1f),
new Color(1f, 0.779611f, 0.569412f, 1f),
new Color(1f, 0.779317f, 0.572647f, 1f),
new Color(1f, 0.779023f, 0.575882f, 1f),
new Color(1f, 0.778728f, 0.579118f, 1f),
new Color(1f, 0.778434f, 0.582353f, 1f),
new Color(1f, 0.77814f, 0.585588f, 1f),
new Color(1f, 0.777846f, 0.588824f, 1f),
new Color(1f, 0.777551f, 0.592059f, 1f),
new Color(1f, 0.777257f, 0.595294f, 1f),
new Color(1f, 0.776963f, 0.59853f, 1f),
new Color(1f, 0.776669f, 0.601765f, 1f),
new Color(1f, 0.776374f, 0.605f, 1f),
new Color(1f, 0.77608f, 0.608235f, 1f),
new Color(1f, 0.775786f, 0.611471f, 1f),
new Color(1f, 0.775492f, 0.614706f, 1f),
new Color(1f, 0.775197f, 0.617941f, 1f),
new Color(1f, 0.774903f, 0.621177f, 1f),
new Color(1f, 0.774609f, 0.624412f, 1f),
new Color(1f, 0.774315f, 0.627647f, 1f),
new Color(1f, 0.77402f, 0.630883f, 1f),
new Color(1f, 0.773726f, 0.634118f, 1f),
new Color(1f, 0.773432f, 0.637353f, 1f),
new Color(1f, 0.773138f, 0.640588f, 1f),
new Color(1f, 0.772843f, 0.643824f, 1f),
new Color(1f, 0.772549f, 0.647059f, 1f)
    };
    /// <summary>
    /// Because the index is clamped, bv values outside the mapped range get the first or the last
    /// entry.
    /// </summary>
    public static Color ColorFromBV(float bv)
    {
        var idx = ColorIndexFromBV(bv);
        return ColorTableBV[idx];
    }

    public static byte ColorIndexFromBV(float bv)
    {
        // Maps bv linearly from [−0.5, 3.5] onto 0..127, clamping outside that range and
        // truncating. For example, bv −0.5 gives 0, bv 0 gives 127 · 0.5 / 4 = 15.875, truncated
        // to 15, and bv 3.5 or more gives 127.
        int index = (int)Mathf.Clamp(127 * (bv + 0.5f) / 4, 0f, 127f);
        return (byte)index;
    }

	/// <summary>
	/// Six-sector HSV conversion with hue in degrees: hue / 60 picks sector i, and f is the
	/// position within it. For example, hue 90, saturation 1 and value 1 give i = 1, f = 0.5, p = 0
	/// and q = 0.5, so case 1 returns (0.5, 1, 0).
	/// </summary>
	public static Color HSV2Color(float hue, float saturation, float value)
	{
		// Zero saturation means grey, with every channel equal to value, and skips the sector
		// logic.
		if (saturation == 0.0f)
			return Color.white * value;
		hue /= 60.0f;
		int i = Mathf.FloorToInt(hue);
		float f = hue - (float)i;
		float p = value * (1.0f - saturation);
		float q = value * (1.0f - saturation * f);
		float t = value * (1.0f - saturation * (1.0f - f));
		switch (i)
		{
		case 0:
			return new Color(value, t, p);
		case 1:
			return new Color(q, value, p);
		case 2:
			return new Color(p, value, t);
		case 3:
			return new Color(p, q, value);
		case 4:
			return new Color(t, p, value);
		// Sector 5 lands here, and so does any i outside 0–4.
		default:
			return new Color(value, p, q);
		}
	}

#endregion
}
}
