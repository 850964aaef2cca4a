/*
 * Drives a solid body's surface from a LOD loader. ConfigureLoader gives the loader the LODNumber
 * callback and LoadingComplete. Once the loader is ready, each frame UpdateMaterial sends the
 * light direction, a tinted color and a distance-based shadow intensity to the material. Readiness
 * comes from the loader rather than being stored here.
 */
using System;
using System.IO;
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.StarWalk {
    public class SolidSurface : BaseSurface {

        public static int MAX_LODS = 4;
        public LodResourceLoaderObject lodLoader;

        private float _shadow = 0.2f;

        /// <summary>
        /// LODNumber is passed as a delegate so the loader can ask for the needed level itself; the
        /// solar object's tag is appended to the texture folder as a subdirectory.
        /// </summary>
        protected override void ConfigureLoader() {
            lodLoader.NeededLOD = LODNumber;
            lodLoader.MaterialLoaded = LoadingComplete;
            lodLoader.texturesPath = Path.Combine(lodLoader.texturesPath, solarObject.tag);
        }

        protected override void Update() {
            base.Update();
            if (lodLoader.IsReady) {
                UpdateMaterial();
            }
        }

        public override void LoadResources() {
            lodLoader.LoadResources();
        }

        public override void UnloadResources() {
            lodLoader.UnloadResources();
        }

        protected void LoadingComplete(int lod) {
            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void UpdateMaterial() {
            Evrerel.Lib.Vector3D sun_dir = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
            // The sun direction is computed in world space and converted to this transform's local
            // space before being set as _LightDir.
            renderer.material.SetVector("_LightDir", transform.InverseTransformDirection(sun_dir));
            Color vColor = mainColor;
            vColor.a *= opacity;

            // Info-animation fading is skipped when the object has a landing mission for the info
            // camera's current or previous object, leaving alpha at mainColor alpha times opacity.
            if (!solarObject.HasLandingMission(SkyCore.infoCamera.skyObject) && !solarObject.HasLandingMission(SkyCore.infoCamera.prevSkyObject)) {
                vColor.a *= solarObject.InfoAnimationAlpha;
            }

            UpdateColors(vColor);

            UpdateShadowIntensity(solarObject.baseObject, SkyCore.skyViewer.ObserverCameraPosition);
        }

        protected void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer) {

			double tan = States.isInfoMode ? SkyCore.infoCamera.SmartTan() : SkyCore.skyViewer.UniversalTan;
			double pixelSize = SkyUtils.PixelSizeByRadius(InfoCameraScript.ScreenGap(), tan, obj.Radius, Vector3D.Distance(observer, obj.GetPosition(SkyCore.navigator)));

            double renderDistance = InfoCameraScript.MagicMissionDistance;

            // Shadow rises linearly from 0.2 at one pixel to 0.5 once pixelSize reaches
            // renderDistance; below one pixel the clamp keeps it at 0.2.
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((pixelSize - 1d) / (renderDistance - 1d), 0d, 1d));

            renderer.material.SetVector("_ShadowIntensity", new Vector2(_shadow, 1.0F - _shadow));
        }

        public float Shadow {
            get { return _shadow; }
        }

        protected virtual void UpdateColors(Color color) {
            renderer.material.SetColor("_Color", color);
        }

        protected int LODNumber() {
            double tan = Math.Tan(SkyCore.skyViewer.TargetFov(solarObject) / 2 * (Math.PI / 180.0));
            float height = SkyCore.skyViewer.UniversalHeight;
			// When preloading is supported, a selected or info-camera object (current or previous)
			// is treated as half the screen high, so it gets a high LOD regardless of distance.
			float pixelSize = FeatureAvailability.SupportPreloadSelectedObject && (SkyCore.selection.GetSelectedObject == solarObject ||
                SkyCore.infoCamera.skyObject == solarObject || SkyCore.infoCamera.prevSkyObject == solarObject) ?
                    height / 2 : SkyUtils.PixelSizeByRadius(height, tan, solarObject.SurfaceRadius, SkyCore.infoCamera.TargetDistance(solarObject));

            // Example: pixelSize 300 gives (int)300*2 = 600, nearest power of two 512, log2 9,
            // minus 6 gives LOD 3; a 1080 screen's 540 gives 1024 and LOD 4; pixelSize 40 gives
            // 80, 64 and LOD 0.
            int lodNum = pixelSize < 1 ? 0 : Mathf.Clamp(
                (int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)pixelSize * 2), 2) - 6, 0, MAX_LODS);

            return lodNum;
        }

        public override bool IsReady {
            get { return lodLoader.IsReady; }
            protected set { }
        }

    }
}
