/*
 * Renders a high-detail version of a body through an Obj6 child component. It swaps Obj6 in for
 * the owner surface's normal mesh when the body covers more than half the smaller screen side and
 * Obj6 reports ready. Init takes the parent body's first main surface as the owner. Start builds
 * the Obj6 child with a main layer, plus a clouds layer when the owner is a CloudsSurface. Each
 * Update copies shadow, cloud tint and rotation, positions, light and draw layer into Obj6, and
 * shader globals carry the color and matrices.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class HDSurface : BaseSurface 
	{
		private Obj6 _hdSurfaceImpl;
		public BaseSurface owner;
		public CloudsSurface ownerCloudsSurface;
		public SolidSurface ownerSolidSurface;
		/// <summary>
		/// Index returned by AddLayer for the clouds layer. It is only meaningful when
		/// ownerCloudsSurface is set.
		/// </summary>
		private int _cloudsLayer;
		private Matrix4x4 mvp_cloud = Matrix4x4.zero;
		/// <summary>
		/// Last color sent to the shader global. Because it starts black, a first call with black
		/// sends nothing.
		/// </summary>
		private Color currentColor = Color.black;
			
		public HDSurface() : base()
		{
		}

		public override void Init(SolarObject solarObject)
		{
			base.Init(solarObject);
			if (this.owner == null) {
				var planet = transform.parent.GetComponent<BaseBody>();
				if (planet != null) {
					this.owner = planet.GetSurface(planet.mainSurfaceNames[0]);
					// The owner is cast both ways. A field stays null when the owner is not of
					// that type, and Start and Update branch on which fields are set.
					this.ownerSolidSurface = this.owner as SolidSurface;
					this.ownerCloudsSurface= this.owner as CloudsSurface;
				}
			}
		}

		protected override void UpdateTransformation () {
  			Shader.SetGlobalMatrix("mvp1_global", mvp1);
			if (ownerCloudsSurface != null && _hdSurfaceImpl != null) {
				// The clouds layer has its own transform, so it gets its own matrix and global.
				BaseBody.CalculateMatrix(ref this.mvp_cloud, solarObject, _hdSurfaceImpl.layers[_cloudsLayer].transform, Vector3D.zero, true);
				Shader.SetGlobalMatrix("mvp1_global_cloud", mvp_cloud);
			}
		}

		private void Start() {
			var go = new GameObject();
			go.name = "Obj6";
			go.transform.parent = transform;			
			
			_hdSurfaceImpl = go.AddComponent<Obj6>();

			int simplificationDistance = 4;  
            		int lodDistance = 5; 
            
            		var surfaceName = solarObject.name;
			// Capitalises the first letter of the object's name, so the name must be non-empty.
			_hdSurfaceImpl.Init(surfaceName.ToString()[0].ToString().ToUpper() + surfaceName.Substring(1), simplificationDistance, lodDistance);

			var textures = new List<string>();
			textures.Add("_MainTex");
			textures.Add("_BumpTex");
			string material = "Surface/PlanetBump";			

       			_hdSurfaceImpl.AddLayer(textures, material, "MainSurface");

			if (ownerCloudsSurface != null) {
				var cloudTextures = new List<string>();
				cloudTextures.Add("_CloudsTex");
				_cloudsLayer = _hdSurfaceImpl.AddLayer(cloudTextures, "Surface/CloudsOnly", "CloudsSurface");
			}
			_hdSurfaceImpl.objCamera = SkyCore.skyViewer.ObserverCamera.camera;
		
			_hdSurfaceImpl.transform.localScale = Vector3.one;
    			_hdSurfaceImpl.transform.localPosition = Vector3.zero;
			gameObject.SetLayerRecursively(gameObject.layer);    			
    			_hdSurfaceImpl.transform.localRotation = Quaternion.identity;		
			// Rendering stays off until Update finds the body large enough on screen.
			_hdSurfaceImpl.ShouldRender = false;
		}
			
		protected override void Update()
		{
			base.Update();
			UpdateColors(mainColor);
			_hdSurfaceImpl.SetShadow(ownerSolidSurface == null ? 0.2f : ownerSolidSurface.Shadow);
			if (ownerCloudsSurface != null) {
				_hdSurfaceImpl.SetColorForLayer(_cloudsLayer, ownerCloudsSurface.CloudsColor);
				// The cloud scroll offset becomes degrees: an offset of −0.3 gives a rotation of
				// −108.
				_hdSurfaceImpl.SetAngleRotForLayer(ownerCloudsSurface.CloudsOffset.x * 360.0f, _cloudsLayer);
			}
			_hdSurfaceImpl.solarObjectPosition = solarObject.position;
			_hdSurfaceImpl.objectTransformPosition = transform.position;
			_hdSurfaceImpl.roundingCompensation = solarObject.position - transform.position;
			// The draw layer is the pixel size divided by 512, truncated, so 1300 px gives 2.
			_hdSurfaceImpl.SetCommonDrawLayer((int)(solarObject.PixelSize / 512f));

    			Vector3D worldlight = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
    			Vector3 rotatedlight = transform.InverseTransformDirection(worldlight);

			// Packs the local light direction into color channels in [0, 1], with x and y negated
			// and z kept. For example, the direction (0, 0, 1) gives (0.5, 0.5, 1).
			Color pos = new Color(0.5f - 0.5f * rotatedlight.x, 0.5f - 0.5f * rotatedlight.y, 0.5f + 0.5f * rotatedlight.z, 0.5f);
			_hdSurfaceImpl.SetLightPos(pos);
			
			if (ownerCloudsSurface != null) {
				_hdSurfaceImpl.SetLightDir(_hdSurfaceImpl.layers[_cloudsLayer].transform.InverseTransformDirection(worldlight));
			}
			// The switch works both ways. The owner's renderer comes back whenever the body
			// shrinks below the threshold or Obj6 is not ready, so only one of the two draws.
			if (solarObject.PixelSize > Mathf.Min(Screen.width, Screen.height) / 2 && _hdSurfaceImpl.IsReady) {
				owner.meshRenderer.enabled = false;
				_hdSurfaceImpl.ShouldRender = true;
			} else {
				owner.meshRenderer.enabled = true;
				_hdSurfaceImpl.ShouldRender = false;
			}
		}	

		public void UpdateColors(Color c)
		{
			// Pushes the global only on change, because _ColorHD is shared by every shader.
			if (currentColor != c) {
				currentColor = c;
				Shader.SetGlobalColor("_ColorHD", currentColor);
			}
		}

		public override bool IsReady
		{
			get {
				return true;
			}
			protected set {}
		}

		void OnEnable() {
			// Re-enabling starts with high detail off, and the next Update decides again.
			if (_hdSurfaceImpl != null)
				_hdSurfaceImpl.ShouldRender = false;
		}

		void OnDisable() {
			// Gives drawing back to the owner's normal mesh while this surface is disabled.
			owner.meshRenderer.enabled = true;
		}
	}
}
