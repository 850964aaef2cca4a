/*
 * Renders a satellite as a loaded 3D prefab on top of the shared SatelliteSurface behaviour. Init
 * looks up the model record, points the prefab loader at a folder chosen by platform, and
 * registers LoadingComplete as the loader's callback. Load and Unload then drive the loader. Each
 * frame the base Update runs the overridden UpdateTransformation to orient the model along its
 * trajectory, and once the prefab is ready the materials receive the sun direction in local space
 * and the cached color.
 */
using System;
using System.IO;
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SatelliteModelObject : SatelliteSurface
    {
        public ResourceLoaderPrefab prefabLoader;
        
        private SatelliteObject satelliteDBObject;
        
        /// <summary>
        /// Base Init is not virtual, so this method runs only when called through a
        /// SatelliteModelObject reference. It still calls the base to store the satellite and
        /// camera and to reparent the object.
        /// </summary>
        public void Init(Satellite satelliteObject, Transform parent, Camera hudCamera)
        {
            base.Init(satelliteObject, parent, hudCamera);
            satelliteDBObject = ObjectsDB.GetSatellite(satelliteObject.noradID);
            // The callback is set before any Load call so that completion is never missed.
            prefabLoader.LoadingComplete = new Action(LoadingComplete);
			// True on every platform except the macOS editor, which reads from the streaming asset
			// bundle folder instead.
			bool resLoad = Application.platform != RuntimePlatform.OSXEditor;
            var storagePath = resLoad ? Path.Combine(StoreEntry.StorageDirName, "SWStore.Satellites") : 
									     Path.Combine(Utils.StreamingAssetBundlePath, "Satellites");
			prefabLoader.sourceType = resLoad ? LODResourceSourceTypes.SYSTEM_STORAGE_IN_ANDROID : 
			                                    LODResourceSourceTypes.ASSET_BUNDLES_IN_ANDROID;
            // Appends to the loader's existing sourcePath, so Init is expected to run once per
            // loader. For example, sourcePath "P" with no record or an empty tag becomes
            // storagePath/P/Default.
            prefabLoader.sourcePath = Path.Combine(storagePath, Path.Combine(prefabLoader.sourcePath, (satelliteDBObject == null ||String.IsNullOrEmpty(satelliteDBObject.modelTag)) ? 
			                  			     "Default" : satelliteDBObject.modelTag));
        }

        /// <summary>
        /// Converts half the target field of view from degrees to radians and takes its tangent.
        /// That value, the viewport height, the satellite radius and the distance give the
        /// on-screen size. For example, a 60° FOV gives tan(30°) ≈ 0.577.
        /// </summary>
        public float PixelSize
        {
            get
            {
				double distance = Vector3D.Distance(satelliteObject.position, SkyCore.skyViewer.ObserverCameraPosition);
				double tan = Math.Tan(SkyCore.skyViewer.TargetFov(satelliteObject) / 2 * (Math.PI / 180));
				return SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.UniversalHeight, tan, satelliteObject.SurfaceRadius, distance);
            }
        }


        public override void UpdateTransformation()
        {
            QuaternionD baseRotation = (satelliteDBObject != null) ? 
                satelliteDBObject.baseRotation : QuaternionD.identity;
                
            // Samples the trajectory one thousandth of a period ahead of the current JD, giving a
            // forward heading.
            Vector3D futurePos = satelliteObject.TrajectoryPosition(
                SkyCore.navigator.JD + satelliteObject.TrajectoryPeriod(false) / 1000.0, false);
            Vector3D toTarget = futurePos - satelliteObject.position;
            // Looks along the heading with the radial outward direction as up, then applies the
            // record's base rotation, or identity when no record exists.
            QuaternionD rot = QuaternionD.LookRotation(toTarget.normalized, satelliteObject.position.normalized) * baseRotation;
                
            transform.localRotation = rot;
            transform.localScale = Vector3.one * (float)satelliteObject.SurfaceRadius;
            // Runs last because the base matrix reads transform.localToWorldMatrix, which must
            // already hold this frame's rotation and scale.
            base.UpdateTransformation();
        }


        protected override void Update()
        {
            base.Update();
            // The prefab's materials exist only after loading, so material updates wait for the
            // loader.
            if (prefabLoader.IsReady)
            {
                UpdateMaterial();
            }
        }
        #region LOADING
        public void Load()
        {
            prefabLoader.LoadResources();
        }

        public void Unload()
        {
            prefabLoader.UnloadResources();
        }

        public void LoadingComplete()
        {
            // Moves the loaded model onto this object's layer so it is culled and drawn like its
            // parent.
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        #endregion
        #region MATERIAL
        /// <summary>
        /// The sun direction is converted to object space before it is passed to the shader as
        /// _LightDir. The cached color is then reapplied, so a color set before loading shows up
        /// once the prefab is ready.
        /// </summary>
        private void UpdateMaterial()
        {
            Vector3D lightDir = (SkyCore.navigator.Sun.position - satelliteObject.position).normalized;
            Vector3 invertLight = transform.InverseTransformDirection(lightDir);
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x =>
                                                                           {
                                                                               x.SetVector("_LightDir", invertLight);
                                                                           });
            UpdateColor(color);
        }
        
        /// <summary>
        /// Holds the last value passed to UpdateColor and stays transparent black (all zero) until
        /// one is set.
        /// </summary>
        new Color color;
        /// <summary>
        /// Replaces the base renderer update by tinting every material of the loaded prefab. Before
        /// loading it only stores the color.
        /// </summary>
        public override void UpdateColor(Color color)
        {
            this.color = color;
            if (prefabLoader.IsReady)
            {
                prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x =>
                {
                    x.SetColor("_Color", color);
                });
            }
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Readiness follows the prefab loader instead of the base setter.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                return prefabLoader.IsReady;
            }
        }
        #endregion

    }
}
