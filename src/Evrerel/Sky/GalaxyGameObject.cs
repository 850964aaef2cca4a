/*
 * Shows a galaxy with a mesh chosen by its catalogue type. Its brightness is scaled by how the
 * galaxy is oriented toward its position direction. The galaxy info is fetched in Start and then
 * read by both Update and LoadResources.
 */
using System.IO;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky
{
    public class GalaxyGameObject : DeepSpaceModelGameObject
    {
        DSOGalaxyInfo info;

        protected override void Start()
        {
            info = ObjectsDB.GetDSOGalaxyInfo(dso.id);
            base.Start();
            // Cancels the base class's doubling, leaving the original scale.
            transform.localScale /= 2f;
        }

        protected override void Update()
        {
            float dotRate = 1f;
            // Types outside G..I dim as their up axis turns away from the position direction, down
            // to a floor of 0.2.
            if (info.Type < DSOGalaxyType.G || info.Type > DSOGalaxyType.I)
            {
                float dot = Vector3.Dot((Vector3)dso.position.normalized, (transform.localRotation * Vector3.up));
                dotRate = Mathf.Max(Mathf.Abs(dot), 0.2f);
            }
            if (info.Type>DSOGalaxyType.I)
            {
                float dot = Vector3.Dot((Vector3)dso.position.normalized, (transform.localRotation * Vector3.right));
                dotRate = Mathf.Max(dotRate * Mathf.Abs(dot), 0.45f);
            }
            float k = (info.Type < DSOGalaxyType.GC || info.Type > DSOGalaxyType.IAGC )? 5f:2.5f; 
            // Must be set before base.Update, which applies it. For example, edge-on with k = 5
            // gives 0.2 × 5 / 10 = 0.1.
            brightnessCorrection = dotRate * k/10;
            base.Update();
        }

        protected override void LoadResources()
        {
            string datapath = PathManager.DSOPathPrefix();
            {
                var fullName = Path.Combine(datapath, Path.Combine("DSO/Mesh", "Galaxy_" + info.type));

                System.Action<LodResource<Mesh>> action = (x) => {
                        if (x != null && meshFilter != null)
                        {
                            this.lodMesh = x;
                            meshFilter.mesh = lodMesh.Asset;
                            ResourcesLoaded();
                        }
                    };
                var resource = LodResourceLoader.MainLoader.EnqueueLoadMeshAsyncWithParams(ResourceSourceType.LocalAssetBundle,
                    new LodMeshLoadParams { CustomFullName = fullName }, action);
                if (resource.IsCompleted)
                {
                    action(resource.LoadedResource);
                }
            }
        }
    }
}
