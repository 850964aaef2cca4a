/*
 * Renders a deep-space object as a flat textured image that crossfades from a point into the full
 * image as its on-screen size grows. Start switches the material to the alpha-textured projection
 * shader before the base setup runs. LoadResources queues two asynchronous texture loads, one for
 * colour and one for alpha. Each load callback goes through UpdateTextures, which binds the
 * textures and reports completion only once both have arrived. Update also dims the image at wide
 * fields of view.
 */
using UnityEngine;
namespace Evrerel.StarWalk
{
    public class DeepSpaceImageGameObject : DeepSpaceGameObject
    {
        protected LODTexture lodTexture;
        protected LODTexture lodAlphaTexture;

        public float fadeFovRate = 40;
        public float fadeFovMax = 0.7f;
		
        protected override void Start()
		{
			Shader shader = Resources.Load("Shaders/ProjColorDeepTextureAlpha") as Shader;
			this.renderer.material.shader = shader;
			
			base.Start();
        }

        protected override void Update()
        {
            base.Update();

            SkyCore.UpdateMatrix(ref mvp1, Evrerel.Lib.Vector3D.zero, this.transform.localToWorldMatrix,0.5,1);

            UpdateTransform(this.renderer);

            float pixelSize = dso.PixelSize;
            // br counts how many minimum pixel sizes the object lies past the point-fade
            // threshold; e.g. MinPixelSize 20, fadePointColorRate 1 and PixelSize 60 give br = (60
            // - 40) / 20 = 1.
            float br = (pixelSize - (this.fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;
            float bodyByPixelSize = Mathf.Clamp01(br / fadeColorRate);
			bodyByPixelSize *= bodyOpacity;
			bool busy = SkyCore.IsBusy(this.dso);
			// The point weight is whatever the body weight leaves, so point and body share one
			// fade; while SkyCore reports the object busy the point starts fully on before the
			// body is subtracted.
			float pointByPixelSize = (busy ? 1 : Mathf.Clamp01((br + this.fadePointColorRate) / this.fadePointColorRate)) - bodyByPixelSize;
            // Applies only once the main texture exists: with fadeFovRate 40 and fadeFovMax 0.7, a
            // 60 degree field gives (60 - 40) / 40 = 0.5, so fovKoef is 0.5, and at 68 degrees or
            // wider it stays at 0.3.
            float fovKoef = lodTexture != null ? 1 - Mathf.Clamp((SkyCore.skyViewer.UniversalFieldOfView - this.fadeFovRate) / this.fadeFovRate, 0, this.fadeFovMax) : 1;

            UpdateColor(color, pointByPixelSize * fovKoef, bodyByPixelSize * fovKoef);
        }

        public override void Rotate(Evrerel.Lib.QuaternionD rotation)
        {
        }

        protected override void LoadResources()
        {
            bool isEditor = Application.platform == RuntimePlatform.OSXEditor;

            string basePath = isEditor ? Utils.StreamingAssetBundlePath : System.IO.Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
            string localPath = System.IO.Path.Combine(basePath, System.IO.Path.Combine("DSO/Main", dso.name));
            LODResourceSourceTypes sourceType = LODResourceSourceTypes.LocalAssetBundle;
            LODResourceLoadParams resourceParams = new LODResourceLoadParams();
            resourceParams.LocalAssetBundlePath = localPath;

            LODResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(sourceType, resourceParams, x =>
           {
               // Ignores a null result, a second delivery, and a callback that arrives after point
               // has been cleared.
               if (x != null && lodTexture == null && point != null)
               {
                   lodTexture = x;
                   UpdateTextures();
               }
           });

            string localAlphaPath = System.IO.Path.Combine(basePath, System.IO.Path.Combine("DSO/Alpha", dso.name));
            LODResourceLoadParams resourceParams2 = new LODResourceLoadParams();
            resourceParams2.LocalAssetBundlePath = localAlphaPath;

            LODResourceLoader.MainLoader.EnqueueLoadTextureAsyncWithParams(sourceType, resourceParams2, x =>
            {
                if (x != null && lodAlphaTexture == null && point != null)
                {
                    lodAlphaTexture = x;
                    UpdateTextures();
                }
            });
        }

        protected void UpdateTextures()
        {
            // Both textures must be present, so whichever callback arrives second does the binding
            // and calls ResourcesLoaded.
            if (lodTexture != null && lodAlphaTexture != null)
            {
                this.renderer.material.SetTexture("_MainTex", lodTexture.Asset);
                this.renderer.material.SetTexture("_AlphaTex", lodAlphaTexture.Asset);
                ResourcesLoaded();
            }
        }
    }
}
