/*
 * Galaxy variant of the mesh renderer. It fetches this object's galaxy record before base setup
 * and picks a mesh by galaxy type. Each frame it sets brightnessCorrection from the angle between
 * the line of sight and the galaxy's axes, before the base Update uses it. Halving the scale after
 * base Start cancels the doubling done there.
 */
using System;
using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class GalaxyGameObject : DeepSpaceModelGameObject
    {
        DSOGalaxyInfo info;  
        
        protected override void Start()
        {
            info = ObjectsDB.GetDSOGalaxyInfo(dso.id);
            base.Start();
            this.transform.localScale /= 2;
        }

        protected override void Update()
        {
            float br = 1;

            // For types below 7 or above 10, brightness follows the absolute cosine between the
            // direction to the object and the galaxy's up axis, floored at 0.2.
            if ((int)this.info.Type < 7 || (int)this.info.Type > 10)
            {
                Vector3D pos = dso.position;
                float dt = Vector3.Dot((Vector3)pos.normalized, this.transform.localRotation * Vector3.up);
                br = Mathf.Max(Mathf.Abs(dt), 0.2f);
            }

            // Above 10 it is further multiplied by the cosine with the right axis, floored at
            // 0.45.
            if ((int)this.info.Type > 10)
            {
                float dt = Vector3.Dot((Vector3)dso.position.normalized, this.transform.localRotation * Vector3.right);
                br = Mathf.Max(br * Mathf.Abs(dt), 0.45f);
            }

            // E.g. type 3 with br 0.5 gives 0.5 * 5 * 0.1 = 0.25.
            float faceMaxCoeff = ((int)this.info.Type <= 6 || (int)this.info.Type >= 15 ? 5.0f : 2.5f);
            this.brightnessCorrection = br * faceMaxCoeff * 0.1f;

            // The base Update runs last so it uses this frame's correction.
            base.Update();
        }

        protected override void LoadResources()
        {
            bool isEditor = Application.platform == RuntimePlatform.OSXEditor;

            string basePath = isEditor ? Utils.StreamingAssetBundlePath : System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
            string localPath = System.IO.Path.Combine(basePath, System.IO.Path.Combine("DSO/Mesh", "Galaxy_"+info.type));
            LODResourceSourceTypes sourceType = LODResourceSourceTypes.LocalAssetBundle;
            LODResourceLoadParams resourceParams = new LODResourceLoadParams();
            resourceParams.LocalAssetBundlePath = localPath;

            LODResourceLoader.MainLoader.EnqueueLoadMeshAsyncWithParams(sourceType, resourceParams, x =>
            {
                if (x != null && meshFilter != null)
                {
                    lodMesh = x;
                    meshFilter.mesh = lodMesh.Asset;
                    ResourcesLoaded();
                }
            });
        }
    }
}
