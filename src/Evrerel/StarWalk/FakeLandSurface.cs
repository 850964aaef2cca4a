/*
 * Shows a prefab that stands in for a body's land surface, loaded from a FakeSurface folder named
 * after the parent body. It fades in only at the very end of a camera flight: alpha stays zero
 * until flight progress passes 0.98 and reaches full at 1. When this is the body being left, the
 * ramp uses 1 minus the progress instead. Each material update also passes the local Sun direction
 * to every material and refreshes the shadow intensity.
 */
using UnityEngine;
using System.IO;

namespace Evrerel.StarWalk
{
    public class FakeLandSurface : PrefabSurface
    {
        private const float StartShift = 0.98f;

        public FakeLandSurface() : base()
        {
        }

        protected override void ConfigureLoader()
        {
            prefabLoader.LoadingComplete = LoadingComplete;

            bool is_mac_editor = Application.platform == RuntimePlatform.OSXEditor;
            string assets_subdir = "SWStore.PlanetsUpgrade";
            string resources_subdir = "PlanetsUpgrade";
            string parentDir = is_mac_editor ? resources_subdir : Path.Combine(StoreEntry.StorageDirName, assets_subdir);
            // Uses one flag bit in the macOS editor and combines two outside it, matching the
            // parentDir choice between the resources folder and the store directory.
            LODResourceSourceTypes type = (LODResourceSourceTypes)(is_mac_editor ? 1 << 1 : 1 << 1 | 1 << 2);
            prefabLoader.sourcePath = Path.Combine(parentDir, Path.Combine(prefabLoader.sourcePath, Path.Combine(solarObject.baseObject.parent.Name, "FakeSurface")));
            prefabLoader.sourceType = type;
        }
        
        private float FlyShift
        {
            get {
                // Returns 0 for any body that is neither the flight target nor the body being
                // left, which keeps it fully transparent.
                if (SkyCore.infoCamera.skyObject == solarObject)
                    return States.flyProgress;
                else if (SkyCore.infoCamera.prevSkyObject == solarObject)
                    return 1 - States.flyProgress;
                else 
                    return 0.0f;
            }
        }

        protected override void UpdateMaterial()
        {
            Vector3D lightDir = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
            Vector3 inverseLight = base.transform.InverseTransformDirection(lightDir);
            Utils.UpdateMaterialRecursively(base.transform, x =>
            {
                x.SetVector("_LightDir", inverseLight);
            });
            Color color = mainColor;
            // For example, a FlyShift of 0.99 gives (0.99 − 0.98) / 0.02 = 0.5. Any value at or
            // below 0.98 clamps to 0.
            float shadowShift = Mathf.Clamp01((FlyShift - StartShift) / (1.0f - StartShift));
            color.a *= opacity * shadowShift;
            UpdateColors(color);
            UpdateShadowIntensity(solarObject.baseObject.parent, SkyCore.skyViewer.ObserverCameraPosition);
        }
    }
}
