/*
 * Shows a nebula's tomography as a cross-fade over the ordinary deep-space image while the app is
 * in info mode. Update moves fade toward showTomography, then CheckInfoBody steps through a
 * sequence of states. Entering info mode starts an async load, and the load callback stores the
 * mesh and material. Once those are stored, TomographyCamera is set up to render into a new
 * RenderTexture. When the camera reports isReady, infoBody shows that texture and fade rises.
 * Leaving info mode lowers fade, and everything is released when fade reaches 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
    public class TomographyGameObject : DeepSpaceImageGameObject
    {
		private LODMaterial lodMaterial;
		LODMesh lodMesh;
		
		bool lastIsInfoMode;
		public DSONebulaInfo info;
		
		public TomographyCamera tomographyCamera;
		public GameObject infoBody;
		public RenderTexture renderTexture;
        private Quaternion tomographyRotation;

        bool showTomography;
        public float fade;


        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            // fade is moved toward 1 while the tomography should show and toward 0 otherwise, with
            // a step of Time.deltaTime / 2.
            MathEx.go_to(ref fade, showTomography ? 1 : 0, Time.deltaTime / 2);
			if (FeatureAvailability.SupportTomography)
			{
				CheckInfoBody();
			}
			base.Update();
            if (infoBody.gameObject.activeSelf)
            {
				// The matrix, transform and rotation of infoBody are refreshed only while it is
				// active.
				SkyCore.UpdateMatrix(ref mvp1, Vector3D.zero, infoBody.transform.localToWorldMatrix, 0.5, 1d);
				
                UpdateTransform(infoBody.renderer);
                
                UpdateTomographyRotation();
            }
        }

        public override void Rotate(QuaternionD rotation)
        {
            if (info != null)
            {
                // Stores the given rotation relative to the object's own rotation and the nebula's
                // base rotation. Calls made before info is loaded are dropped.
                tomographyRotation = Quaternion.Inverse(transform.rotation) * (Quaternion)rotation * Mathfx.Conjugate(info.BaseRotation);
            }
        }

        void UpdateTomographyRotation()
        {
            // The material's _Rotation matrix holds the inverse of the stored rotation, with no
            // translation or scale.
            Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(tomographyRotation), Vector3.one);
            tomographyCamera.material.SetMatrix("_Rotation", rot);
        }

		void CheckInfoBody()
		{	
			// Reacts only to a change of info mode, so the resources load once each time info mode
			// is entered.
			if (States.isInfoMode != lastIsInfoMode)
			{
				lastIsInfoMode = States.isInfoMode;
				
				if (States.isInfoMode)
				{
					LoadInfoResources();

					// Info mode was re-entered during a fade-out, so the view is still set up and
					// only needs to fade back in.
					if (infoBody.gameObject.activeSelf)
					{
						showTomography = true;
					}
				}
			}
            
			// This setup runs once per load, because activating the camera closes this condition.
			// lodMaterial is set only by the load callback.
			if (States.isInfoMode && lodMaterial != null && !tomographyCamera.gameObject.activeSelf)
            {
				if (info == null)
				{
					info = ObjectsDB.GetDSONebulaInfo(dso.id);
				}

                tomographyRotation = Mathfx.Conjugate(info.BaseRotation);

                // The render texture is square (256 or 128 pixels) and has no depth buffer.
                int size = FeatureAvailability.SupportFullTomographyTexture ? 256 : 128;
				renderTexture = new RenderTexture(size, size, 0);

                tomographyCamera.material = lodMaterial.Asset;
				tomographyCamera.mesh = lodMesh.Asset;
				tomographyCamera.renderTexture = renderTexture;
				// Cleared so infoBody waits until the camera has rendered into the new texture.
				tomographyCamera.isReady = false;

                tomographyCamera.material.SetFloat("_Fade", FeatureAvailability.SupportFullTomographyGrid ? info.fade / 2f : info.fade);
                UpdateTomographyRotation();

                tomographyCamera.gameObject.SetActive(true);
            }
			
			// infoBody starts fully transparent, and UpdateColor then fades it in as fade rises.
			if (States.isInfoMode && lodMaterial != null && tomographyCamera.gameObject.activeSelf && !infoBody.gameObject.activeSelf && tomographyCamera.isReady)
            {
                infoBody.renderer.material.SetTexture("_MainTex", renderTexture);

                infoBody.transform.localScale = Vector3.one * info.scale;
                infoBody.transform.position = info.position;

                infoBody.renderer.material.SetColor("_Color", Color.clear);
                infoBody.gameObject.SetActive(true);
				
				showTomography = true;
			}

			// Leaving info mode only starts the fade-out. The teardown below waits until fade
			// reaches 0.
			if (!States.isInfoMode && fade != 0 && showTomography)
            {
                showTomography = false;
            }

			if (!States.isInfoMode && fade == 0 && !showTomography)
            {
				lodMaterial = null;
				lodMesh = null;
				
				infoBody.gameObject.SetActive(false);
                infoBody.renderer.material.SetTexture("_MainTex", null);
				tomographyCamera.gameObject.SetActive(false);
				tomographyCamera.material = null;
				tomographyCamera.mesh = null;
				tomographyCamera.renderTexture = null;
				// A RenderTexture is a Unity object, so it must be destroyed explicitly. Dropping
				// the reference does not free it. info stays cached for the next entry.
				if (renderTexture != null)
					Destroy(renderTexture);
				renderTexture = null;
			}
		}

        public override void UpdateColor(Color color, float pointAlpha, float bodyAlpha)
        {
            base.UpdateColor(color, pointAlpha, bodyAlpha);
			
			if (lodMaterial != null)
            {
				if (tomographyCamera.gameObject.activeSelf)
                {
					tomographyCamera.material.SetColor("_Color", color);
					
					// infoBody gets alpha fade and the regular image gets 1 − fade, so the two
					// cross-fade. For example, at fade 0.25 the body is at 0.25 and the image at
					// 0.75.
					infoBody.renderer.material.SetColor("_Color", new Color(1, 1, 1, fade) * color);

					if (tomographyCamera.isReady)
					{
						renderer.material.SetColor("_Color", new Color(1, 1, 1, 1 - fade) * color);
					}
                }
            }
        }
		
		private void LoadInfoResources()
		{
			bool isEditor = Application.platform == RuntimePlatform.OSXEditor;
			// In the macOS editor the bundles come from the streaming asset path. Elsewhere they
			// come from "SWStore.DSO" under the store storage directory.
			string root = isEditor ? Utils.StreamingAssetBundlePath : Path.Combine(StoreEntry.StorageDir(), "SWStore.DSO");
			string path0 = Path.Combine("DSOTomography/Main", dso.name);
			string path1 = Path.Combine("DSOTomography/Mesh", "Grid" + (FeatureAvailability.SupportFullTomographyGrid ? "Full" : string.Empty));
			string name = "TomographyModel";
			
			Dictionary<string, LODMaterialTextureLoadParams> textureParams = new Dictionary<string, LODMaterialTextureLoadParams>();
			LODResourceLoadParams meshParams;
			LODResourceSourceTypes sourceType = LODResourceSourceTypes.LocalAssetBundle;
			textureParams["Main"] = new LODMaterialTextureLoadParams();
			
			textureParams["Main"].LocalAssetBundlePath = Path.Combine(root, path0);

			meshParams = new LODResourceLoadParams();
			meshParams.LocalAssetBundlePath = Path.Combine(root, path1);
			
			LODResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsyncWithParams(name, sourceType, meshParams, textureParams,
                (meshRes, matRes) =>
                {
					// Results that arrive after info mode has ended, or after point is gone, are
					// discarded. The load is retried on the next entry into info mode.
					if (matRes != null && meshRes != null && this.point != null && States.isInfoMode)
					{
						lodMaterial = matRes;
						lodMesh = meshRes;
					}
                });
		}
	}
}
