/*
 * Shows a globular cluster as a mesh picked by its concentration index and loaded asynchronously.
 */
using Evrerel.MathLib;
using UnityEngine;
using System.IO;

namespace Evrerel.Sky
{
    public class GlobularGameObject : DeepSpaceModelGameObject
    {
        protected override void LoadResources()
        {

            DSOGlobularInfo info = ObjectsDB.GetDSOGlobularInfo(dso.id);
            string datapath = PathManager.DSOPathPrefix();
            {
                var fullName = Path.Combine(datapath, Path.Combine("DSO/Mesh", "Globular_" + info.concentrationIndex));

                System.Action<LodResource<Mesh>> action = (x) => {
                        // The mesh is assigned only if the MeshFilter still exists.
                        if (x != null && meshFilter != null)
                        {
                            this.lodMesh = x;
                            meshFilter.mesh = lodMesh.Asset;
                            ResourcesLoaded();
                        }
                    };
                var resource = LodResourceLoader.MainLoader.EnqueueLoadMeshAsyncWithParams(ResourceSourceType.LocalAssetBundle,
                    new LodMeshLoadParams { CustomFullName = fullName }, action);
                // Results that are already loaded are applied immediately.
                if (resource.IsCompleted)
                {
                    action(resource.LoadedResource);
                }
            }
        }
    }
}
