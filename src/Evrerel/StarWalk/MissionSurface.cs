/*
 * Shows a space mission's model as a prefab. It is loaded from a folder chosen by the mission's
 * parent body and a model tag, both looked up for the current JD. Each material update sets the
 * local Sun direction and the faded color on every material. It also sets a shadow intensity that
 * blends between dark-side and light-side values according to where the craft sits relative to its
 * parent and the Sun.
 */
using UnityEngine;
using System.IO;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public class MissionSurface : PrefabSurface
    {
        /// <summary>
        /// The two vectors are blended and sent to the shader as _ShadowIntensity, at the dark side
        /// and the light side respectively.
        /// </summary>
        public Vector2 shadowIntensityOnDarkSide = new Vector2(0.5f, 0.5f);
        public Vector2 shadowIntensityOnLightSide = new Vector2(0.2f, 0.8f);

        public MissionSurface() : base()
        {
        }

        protected override void ConfigureLoader()
        {
            prefabLoader.LoadingComplete = LoadingComplete;

            bool is_mac_editor = Application.platform == RuntimePlatform.OSXEditor;
            string assets_subdir = "SWStore.PlanetsUpgrade";
            string resources_subdir = "PlanetsUpgrade";
            string parentDir = is_mac_editor ? resources_subdir : Path.Combine(StoreEntry.StorageDirName, assets_subdir);
            ResourceSourceType type = (ResourceSourceType)(is_mac_editor ? 1 << 1 : 1 << 1 | 1 << 2);

            // The tag comes from the orbit in effect at the current JD, so the chosen model folder
            // depends on time.
            string modelTag = ObjectsDB.MissionModelTag(solarObject.id, solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD));
            // The model folder comes from the parent body's name and the mission's model tag.
            prefabLoader.sourcePath = Path.Combine(parentDir, Path.Combine(prefabLoader.sourcePath, Path.Combine(solarObject.baseObject.Parent(TimeManager.Instance.JD).Name, modelTag)));
            prefabLoader.sourceType = type;
        }
        
        protected override void UpdateMaterial()
        {
            Vector3D lightPos = Objects.sun.position;
            Vector3D surfacePos = solarObject.position;
            Vector3D lightDir = (Vector3D) (lightPos - surfacePos).normalized;
            Vector3 inverseLight = base.transform.InverseTransformDirection((Vector3) lightDir);
            Utils.UpdateMaterialRecursively(base.transform, x =>
            {
                x.SetVector("_LightDir", inverseLight);
            });
            Color color = mainColor;
            // Alpha also follows InfoState's animation alpha for this object.
            color.a *= opacity * InfoState.AnimationAlpha(solarObject);
            UpdateColors(color);

            Vector3D parentPos = (Vector3D) solarObject.baseObject.Parent(TimeManager.Instance.JD).GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter);
            Vector3D planet2object = (Vector3D) (surfacePos - parentPos).normalized;

            // D is 1 when the craft lies between its parent and the Sun, and −1 when it lies
            // directly behind the parent.
            double D = Vector3D.Dot(lightDir, planet2object);   // [-1 : 1]

            // The weight 0.5 + D is clamped to [0, 1]. It reaches the light-side values at D ≥ 0.5
            // and the dark-side values at D ≤ −0.5, and D = 0 gives the midpoint (0.35, 0.65).
            Vector2 shadow = Vector2.Lerp(shadowIntensityOnDarkSide, shadowIntensityOnLightSide, (float) MathEx.clamp01(0.50000 + D));
            Utils.UpdateMaterialRecursively(base.transform, x => {
                x.SetVector("_ShadowIntensity", shadow);
            });
        }
    }
}
