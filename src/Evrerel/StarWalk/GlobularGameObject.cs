/*
 * Globular cluster variant of the mesh renderer: it looks up this object's cluster record and
 * asynchronously loads the mesh bundle named by its concentration index, so clusters sharing an
 * index share a bundle path. The callback installs the mesh and calls ResourcesLoaded only when a
 * non-null mesh arrives while the mesh filter is still assigned.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class GlobularGameObject : DeepSpaceModelGameObject
    {
        protected override void LoadResources()
        {
            DSOGlobularInfo info = ObjectsDB.GetDSOGlobularInfo(dso.id);

            bool isEditor = Application.platform == RuntimePlatform.OSXEditor;

            string basePath = isEditor ? Utils.StreamingAssetBundlePath : System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
            string localPath = System.IO.Path.Combine(basePath, System.IO.Path.Combine("DSO/Mesh", "Globular_"+ info.concentrationIndex));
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
