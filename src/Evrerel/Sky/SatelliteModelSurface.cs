/*
 * Shows a satellite as a prefab model loaded from an asset bundle. Init picks the bundle path from
 * the satellite's database model tag, or "Default", chooses a base rotation and hooks
 * LoadingComplete into the loader; Load and Unload drive that loader. After loading, child
 * rotations are reset, then the transformation and material are refreshed. While the loader is
 * ready, each Update resends the light direction and the stored color. The reflector subclass
 * skips the base path setup and uses a fixed rotation about the right axis.
 */
using System;
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class OrbitalReflectorModelSurface : SatelliteModelSurface
    {
        /// <summary>
        /// The base Init is not called here, so the loader keeps whatever sourcePath it already
        /// holds and no database record is looked up.
        /// </summary>
        public override void Init(Satellite satelliteObject, Transform parent)
        {
            this.satelliteObject = satelliteObject;
            transform.parent = parent;

            prefabLoader.LoadingComplete = LoadingComplete;
        }

        public override void UpdateTransformation()
        {
            // This is reassigned on every call, before the base class composes it with the body
            // rotation.
            _baseRotation = QuaternionD.AngleAxis(90d * Mathf.Deg2Rad, Vector3D.right);
            base.UpdateTransformation();
        }
    }

    public class SatelliteModelSurface : SatelliteSurface
    {
        public PrefabResourceLoaderObject prefabLoader;

        private SatelliteObject satelliteDBObject;
        protected QuaternionD _baseRotation;

        private Color color;

        public override void Init(Satellite satelliteObject, Transform parent)
        {
            base.Init(satelliteObject, parent);
            // The record may be null. Both the model tag choice and the base rotation below fall
            // back to defaults in that case.
            satelliteDBObject = ObjectsDB.GetSatellite(satelliteObject.id);

            prefabLoader.LoadingComplete = LoadingComplete;

            string mainPath = PathManager.SatelliteModelPathPrefix();

            prefabLoader.sourceType = PathManager.UseStreamingAssets() ? ResourceSourceType.LocalStreamingAssetBundle : ResourceSourceType.LocalAssetBundle;

            // * Default prefap name is "Default", at least should be. But it doesn't apply to everything.
            bool useSatelliteModelTag = satelliteDBObject != null && !String.IsNullOrEmpty(satelliteDBObject.modelTag) && !Unlocker.LoadDefaultAssets();
            // The path is built as mainPath / existing sourcePath / tag.
            // Unlocker.LoadDefaultAssets forces "Default" even when a tag exists.
            prefabLoader.sourcePath = Path.Combine(mainPath, Path.Combine(prefabLoader.sourcePath, useSatelliteModelTag ? satelliteDBObject.modelTag : "Default"));

            QuaternionD baseRotation = QuaternionD.AngleAxis(90, Vector3D.up);
            // Without a database record, the model turns 90 about the up axis; otherwise the
            // record's own base rotation is used.
            _baseRotation = satelliteDBObject == null ? baseRotation : (QuaternionD)satelliteDBObject.baseRotation;
        }

        /// <summary>
        /// The half field of view is converted from degrees to radians before tan. That tan, the
        /// viewer height, the surface radius and the viewer distance give the on-screen size.
        /// </summary>
        public float PixelSize
        {
            get {
                var distance = Vector3D.Distance(satelliteObject.position, SkyCoreBase.Viewer.Position);
                var tanvalue = System.Math.Tan(SkyCoreBase.Viewer.TargetFov(satelliteObject) / 2 * (System.Math.PI / 180));
                return SkyUtils.PixelSizeByRadius(SkyCoreBase.Viewer.Height, tanvalue, satelliteObject.SurfaceRadius, distance);
            }
        }

        public override void UpdateTransformation()
        {
            // The body's rotation at the current JD is applied first, then the model's fixed base
            // rotation.
            QuaternionD comp     = (satelliteObject.baseObject.GetLocalRotation(TimeManager.Instance.JD));
            QuaternionD baseRot = comp * _baseRotation;

            transform.localRotation = (Quaternion)baseRot;

            // The model is scaled by the surface radius, so the prefab is treated as unit-sized.
            transform.localScale = Vector3.one * (float)satelliteObject.SurfaceRadius;

            base.UpdateTransformation();
        }

        protected override void Update()
        {
            base.Update();
            // Update shader if loaded
            if (prefabLoader.IsReady)
            {
                UpdateMaterial();
            }
        }

        public void Load()
        {
            prefabLoader.LoadResources();
        }

        public void Unload()
        {
            prefabLoader.UnloadResources();
        }

        public void LoadingComplete(int lod)
        {
            // The loaded model takes this object's layer, so it is drawn by the same cameras as
            // the surface.
            prefabLoader.lodGameObject.SetLayerRecursively(this.gameObject.layer);

            Action<Transform> func = (x) =>
            {
                x.localRotation = Quaternion.identity;
            };

            // Every transform under the LOD object has its local rotation zeroed, so only this
            // transform orients the model.
            Utils.UpdateTransformRecursively(prefabLoader.lodGameObject.transform, func);

            // The transformation is updated before the material, because UpdateMaterial converts
            // the light direction through this transform.
            UpdateTransformation();
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            // The negated realPosition points from the satellite back to the origin of that frame.
            // It is normalized and turned into model space for the shader's _LightDir.
            Vector3D dir = -satelliteObject.realPosition;
            dir = dir.normalized;
            Vector3 invertLight = transform.InverseTransformDirection((Vector3)dir);


            Action<Material> func = (m) =>
            {
                m.SetVector("_LightDir", invertLight);
            };

            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, func);
            // The stored color is reapplied, so a color set before loading finished still reaches
            // the new materials.
            UpdateColor(color);
        }

        public override void UpdateColor(Color color)
        {
            // The color is stored even when the model is not ready. UpdateMaterial applies it
            // later.
            this.color = color;
            if (prefabLoader.IsReady)
            {
                Action<Material> func = (m) =>
                {
                    m.SetColor("_Color", color);
                };

                Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, func);
            }
        }

        public override bool IsReady
        {
            get { return prefabLoader.IsReady; }
        }
    }
}
