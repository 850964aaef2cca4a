/*
 * Drives the moon's surface material. Every render pass sets anti-aliasing, shadow strength tied
 * to the info fade, and a landing-marker value from camera distance. UpdateMaterial binds the
 * textures Init loaded and builds an Earth-shadow model from the sun, Earth and moon positions.
 * LODCoef turns the moon's on-screen size into a 0–1 coefficient that sets shadow softness and
 * bump strength.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.StarWalk {
	public class MoonSurface : SolidSurface 
	{
		Texture2D earthShadowTexture;
        Texture2D gradientTexture;
        const int MAX_LODS = 4;
        Renderer renderer { get { return meshRenderer; } }
		
        void OnWillRenderObject() {
            var pixelSize = SkyCore.skyViewer.PixelSize(solarObject);
            // This is the fraction of the camera height that the body covers, clamped to 0–1. For
            // example, half the screen height gives 0.5 and an _AAFactor of 4.5.
            var pixelRate = Mathf.Clamp01(pixelSize / Camera.current.pixelHeight);
            renderer.material.SetFloat("_AAFactor", Mathf.Lerp(3.0f, 6.0f, pixelRate));

            // Shadow intensity
            var inc = Mathf.Lerp(0.2f, 0f, SolarScript.infoFade);
            renderer.material.SetVector("_ShadowIntensity", new Vector2(inc, 1 - inc));

            // Landing site marker
            var dist = Vector3D.Distance(solarObject.position, SkyCore.skyViewer.ObserverCameraPosition);
            // This is the height above the surface in surface radii, clamped to 0–1. It reads 0 at
            // the surface and 1 once the camera is two radii from the centre or farther.
            renderer.material.SetFloat("_Landing", (float)MathEx.clamp01(dist / solarObject.SurfaceRadius - 1));
        }

        public override void Init(SolarObject solarObject) 
		{
			base.Init(solarObject);
			
			earthShadowTexture = Resources.Load("Textures/Planets/Sprites/Earth-shadow") as Texture2D;
            gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
		}

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            var albedo1 = LODCoef();

            renderer.material.SetTexture("_ShadowTex", earthShadowTexture);
            renderer.material.SetTexture("_LightTex", gradientTexture);

            renderer.material.SetFloat("_PhaseAlpha", 0.03f);
            renderer.material.SetFloat("_SoftShadow", 2f - albedo1);
            renderer.material.SetFloat("_ShiftShadow", 0.5f);
            renderer.material.SetFloat("_Brightness", 1f);

            var sun = Objects.sun;
            var moon = Objects.moon;
            var earth = Objects.earth;

            renderer.material.SetFloat("_FakeSize", (float)(solarObject.SurfaceRadius / moon.baseObject.Radius));

            float sunRadius = (float)sun.baseObject.Radius;
            float moonRadius = (float)moon.baseObject.Radius;
            float earthRadius = (float)earth.baseObject.Radius;

            Vector3 sunPosition = (Vector3)sun.position;
            Vector3 earthPosition = (Vector3)earth.position;
            Vector3 moonPosition = (Vector3)moon.position;

            float d_be = Vector3.Distance(sunPosition, earthPosition);
            float d_am = Vector3.Distance(moonPosition, earthPosition);

            // Half-angle of the umbra cone. umbraD divides Earth's radius by this angle in
            // radians, a small-angle estimate of how far the cone reaches behind Earth.
            float umbraAngle = Mathf.Asin((sunRadius - earthRadius) / d_be);
            float umbraD = earthRadius / umbraAngle;
            // Cone radius at the moon's near side. Abs keeps it positive when that point lies past
            // the cone tip.
            float umbraRadius = Mathf.Abs(umbraD - (d_am - moonRadius)) * Mathf.Tan(umbraAngle);

            float penumbraAngle = Mathf.Atan((sunRadius + earthRadius) / d_be);
            float penumbraRadius = earthRadius + d_am * Mathf.Tan(penumbraAngle);

            Vector3 direction = (earthPosition - sunPosition).normalized;
            Vector3 umbraCenter = earthPosition + direction * d_am;

            renderer.material.SetVector("_EarthShadowPoint", umbraCenter);

            renderer.material.SetFloat("_Umbra", umbraRadius);
            renderer.material.SetFloat("_Penumbra", penumbraRadius);

            // The falloff spends 0.6 across the umbra radius and 0.4 across the penumbra ring
            // between the two radii.
            renderer.material.SetFloat("_UmbraK", 0.6f / umbraRadius);
            renderer.material.SetFloat("_PenumbraK", 0.4f / (penumbraRadius - umbraRadius));

            renderer.material.SetFloat("_BumpIntensity", albedo1 * albedo1);
        }

		float LODCoef() 
		{
            double tanFov = System.Math.Tan(SkyCore.skyViewer.TargetFov(solarObject) / 2.0 * (System.Math.PI / 180.0));
            float rHeight = SkyCore.skyViewer.UniversalHeight;

            float pixelSize = SkyUtils.PixelSizeByRadius(rHeight, tanFov, solarObject.SurfaceRadius, Vector3D.Distance(solarObject.position, SkyCore.skyViewer.Position));
            float lodMin = 2f;
            // log2 of twice the pixel size, minus 6, clamped to 2–4. So 128 px gives 8 − 6 = 2,
            // 256 gives 3, and 512 gives 4.
            float pixelSizeLOD = Mathf.Clamp(Mathf.Log(pixelSize * 2.0f, 2f) - 6f, lodMin, (float)MAX_LODS);

            // Rescales to 0–1, so those three examples give 0, 0.5 and 1.
            pixelSizeLOD = (pixelSizeLOD - lodMin) / (MAX_LODS - lodMin);
            
            return pixelSizeLOD; 
	    }
	}
}
