/*
 * Draws the surface of a sun-like body. The two detail textures scroll in opposite directions over
 * time. The disk takes the object's color, opacity and info fade, and its anti-aliasing factor
 * rises as the disk fills more of the screen. A glow (the crown) fades in when the shared
 * sunIntensity falls to near zero. UpdateTransformation sets the crown animation's target and
 * places the glow, while UpdateMaterial advances that animation and applies it to the glow's
 * alpha.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SunSurface : SolidSurface
    {
        public float Speed = 0.3f;

        /// <summary>
        /// Static, so one value is shared by every SunSurface, and 0.001 is the cut-off for showing
        /// the crown.
        /// </summary>
        public static float sunIntensity;
        public Transform glowTransform;

        private AnimatedFloat crownVisibility = new AnimatedFloat();

        private Texture2D gradientTexture;

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);
            gradientTexture = Resources.Load("Textures/Gradient") as Texture2D;
        }

        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            // For LOD x, Math.Min(2, x) is formatted as "00", so level 5 loads "StarDetailL02";
            // every level above 2 reuses the level-2 textures.
            lodLoader.materialTextureNameParams = x =>
                new Dictionary<string, LodMaterialTextureLoadParams>
                {
                    { "DetailL", new LodMaterialTextureLoadParams{CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailL" + Math.Min(2, x).ToString("00"), typeof(Texture))}},
                    { "DetailR", new LodMaterialTextureLoadParams{CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("Stars/Detail/StarDetailR" + Math.Min(2, x).ToString("00"), typeof(Texture))}},
                };
        }

        void OnWillRenderObject()
        {
            float pixelSize = SkyCoreBase.Viewer.PixelSize(solarObject);
            // For example, a 540-pixel disk on a 1080-pixel screen gives 0.5, which sets _AAFactor
            // to 3.5.
            float sizeOnScreen = Mathf.Clamp01(pixelSize / Camera.current.pixelHeight); //Disk size expressed as proportion from the screen size
            meshRenderer.material.SetFloat("_AAFactor", Mathf.Lerp(1, 6, sizeOnScreen));
        }

        protected override void UpdateTransformation()
        {
            base.UpdateTransformation();

            if (glowTransform != null)
            {
                // Animations start only when the target differs, so a steady intensity doesn't
                // restart the 0.5-second fade each frame.
                if (sunIntensity <= 0.001f && crownVisibility.target != 1)
                {
                    crownVisibility.StartAnimation(1, crownVisibility.Current, Curve.NonLinear, 0.5f);
                }

                if (sunIntensity > 0.001f && crownVisibility.target != 0)
                {
                    crownVisibility.StartAnimation(0, crownVisibility.Current, Curve.NonLinear, 0.5f);
                }

                // The glow is repositioned only while it is at least partly visible.
                if (crownVisibility.Current > 0)
                {
                    float radius = (float)SkyCoreBase.Viewer.SurfaceRadius(solarObject);
                    Vector3 cameraVector = (Vector3)SkyCoreBase.Viewer.Position;
                    float cameraDist = Vector3.Distance(cameraVector, this.transform.position);
                    PlaceObjectBeforeCamera(radius * 0.925f, radius * 0.4f, cameraVector, cameraDist, this.transform.position, glowTransform);
                }
            }
        }

        void OnEnable()
        {
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            meshRenderer.material.SetTexture("_LightTex", gradientTexture);

            double time = Time.timeSinceLevelLoad / 20;
            // IEEERemainder wraps the offset into [-0.5, 0.5]; with Speed 0.3, the offset moves
            // 0.015 per second.
            float offset = (float)Math.IEEERemainder(Speed * time, 1);

            meshRenderer.material.SetTextureOffset("_DetailLTex", new Vector2(offset, 0));
            meshRenderer.material.SetTextureOffset("_DetailRTex", new Vector2(-offset, 0));

            Color color = mainColor;
            color.a *= opacity;
            // Every object except the one shown in the info view is also dimmed by infoFade.
            if (InfoState.skyObject != solarObject)
            {
                color.a *= infoFade;
            }

            meshRenderer.material.SetColor("_Color", color);

            if (glowTransform != null)
            {
                // The animation advances only here, so the crown fades only while UpdateMaterial
                // runs, and its alpha also carries the disk's fades.
                color.a *= crownVisibility.Update(Time.deltaTime);
                glowTransform.GetComponent<Renderer>().material.SetColor("_Color", color);
            }
        }

        /// <summary>
        /// Sets the scale of the transform from the tangent circle seen from the camera (r²/d from
        /// the centre, radius √(r²−(r²/d)²)), shrinking it along the cone towards the camera by
        /// shift. It faces the camera with an extra 90° turn about the right axis. For r=1, d=2 and
        /// shift 0.4: 0.5, 0.866, apex 1.5 and scale 0.866·1.1/1.5≈0.635.
        /// </summary>
        private static void PlaceObjectBeforeCamera(float radius, float shift, Vector3 cameraPosition, float cameraDistance, Vector3 basePosition, Transform transformObject)
        {
            if (cameraDistance <= 0)
            {
                return;
            }

            float radiusSqrt = radius * radius;
            float visibleCircleRadius = radiusSqrt / cameraDistance;
            float circleRadius = Mathf.Sqrt(radiusSqrt - visibleCircleRadius * visibleCircleRadius);
            float cameraApex = cameraDistance - visibleCircleRadius;
            float scale = circleRadius * (cameraApex - shift) / cameraApex;
            scale /= radius;
            Vector3 dir = (cameraPosition - basePosition).normalized * (visibleCircleRadius + shift);

            // NaN occurs when the camera is inside the sphere (d<r), because the square root's
            // argument turns negative; the transform is then left unchanged.
            if (float.IsNaN(scale))
            {
                Debug.LogError("PlaceObjectBeforeCamera error (" + transformObject.name + ")");
                return;
            }

            transformObject.localScale = new Vector3(scale, scale, scale);
            transformObject.position = basePosition + dir;
            transformObject.rotation = Quaternion.LookRotation(-dir) * Quaternion.AngleAxis(90, Vector3.right);
        }
    }
}
