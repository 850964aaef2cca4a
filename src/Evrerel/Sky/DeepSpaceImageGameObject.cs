/*
 * Draws a deep-space object as a textured quad whose point and body colours fade with its apparent
 * pixel size and the field of view. Update recomputes the fade rates every frame. LoadResources
 * starts two independent texture loads, main and alpha. UpdateTextures binds them only when both
 * have arrived.
 */
using System.IO;
using UnityEngine;
using Evrerel.MathLib;
using static Evrerel.Sky.SkyCoreBase;

namespace Evrerel.Sky
{
    public class DeepSpaceImageGameObject : DeepSpaceGameObject
    {
        protected LodResource<Texture> lodTexture;
        protected LodResource<Texture> lodAlphaTexture;
        public float fadeFovRate = 40f;
        public float fadeFovMax = 0.7f;

        protected override void Start()
        {
            base.Start();
        }
        protected override void Update()
        {
            base.Update();
            UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1.0);
            UpdateTransform(meshRenderer);

            // z measures how far the pixel size is past (fadePointColorRate + 1) minimum sizes, in
            // minimum-size units. For example, with fadePointColorRate = 2, a pixel size of
            // 3×MinPixelSize gives z = 0.
            float z = (Viewer.PixelSize(dso) - (fadePointColorRate + 1f) * dso.MinPixelSize) / dso.MinPixelSize; //pixelSize = 0 - 0.707 - 1.414 - 

            float bodyRate = Mathf.Clamp01(z / fadeColorRate);
            // The body ramps in over fadeColorRate units of z and is capped by bodyOpacity.
            bodyRate *= bodyOpacity;// star layers will be visible after bodyrate increasing higher than this layers opasity

            bool isSpecialObject = IsBusy(dso);

            // pointRate ramps from 0 at z = -fadePointColorRate to 1 at z = 0, minus the body
            // share, so point and body hand over smoothly. Busy objects keep the full point.
            float pointRate = (isSpecialObject? 1f : Mathf.Clamp01((z + fadePointColorRate) / fadePointColorRate)) - bodyRate;

            // Wider views dim the image once a texture exists. With fadeFovRate 40: FOV 60 gives 1
            // - 0.5 = 0.5, FOV 100 is capped at 1 - 0.7 = 0.3, and FOV under 40 gives 1.
            float fovFadeRate = lodTexture == null ? 1 : (1 - Mathf.Clamp((float)((Viewer.UniversalFieldOfView - fadeFovRate)/ fadeFovRate), 0, fadeFovMax));
                
            UpdateColor(color, pointRate * fovFadeRate, bodyRate * fovFadeRate);
        }

        /// <summary>
        /// Empty override, so rotations passed in are not applied to this object.
        /// </summary>
        public override void Rotate(QuaternionD rotation)
		{
            
		}

        protected override void LoadResources()
        {
            string datapath = PathManager.DSOPathPrefix();
            {
                var fullName = Path.Combine(datapath, Path.Combine("DSO/Main", dso.name));
                System.Action<LodResource<Texture>> action = (x) => {
                        // Guarding on the field being unset makes a second invocation of this
                        // callback do nothing.
                        if (x != null && lodTexture == null && point != null)
                        {
                            this.lodTexture = x;
                            UpdateTextures();
                        }
                    };
                var resource = LodResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(ResourceSourceType.LocalAssetBundle,
                    new LodTextureLoadParams { CustomFullName = fullName }, action);
                // A load that is already complete is applied at once rather than waiting for the
                // callback.
                if (resource.IsCompleted)
                {
                    action(resource.LoadedResource);
                }

            }

            {
                var fullName = Path.Combine(datapath, Path.Combine("DSO/Alpha", dso.name));
                System.Action<LodResource<Texture>> action = (x) => {
                        if (x != null && lodAlphaTexture == null && point != null)
                        {
                            this.lodAlphaTexture = x;
                            UpdateTextures();
                        }
                    };
                var resource = LodResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(ResourceSourceType.LocalAssetBundle,
                    new LodTextureLoadParams { CustomFullName = fullName }, action);
                if (resource.IsCompleted)
                {
                    action(resource.LoadedResource);
                }
            }


        }

        protected void UpdateTextures()
        {
            // ResourcesLoaded fires only when the second of the two textures lands.
            if (lodTexture != null && lodAlphaTexture != null)
            {
                meshRenderer.material.SetTexture("_MainTex", lodTexture.Asset);
                meshRenderer.material.SetTexture("_AlphaTex", lodAlphaTexture.Asset);
                ResourcesLoaded();
            }
        }
    }
}
