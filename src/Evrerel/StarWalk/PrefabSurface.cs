/*
 * Renders a celestial surface from a prefab that a ResourceLoaderPrefab loads, and writes shader
 * parameters onto the loaded LOD object through Utils.UpdateMaterialRecursively. ConfigureLoader
 * points the loader at a folder named by the object's tag and hooks LoadingComplete.
 * LoadingComplete sets layers, the matrix and the material once the prefab arrives. After that,
 * each Update reapplies light direction, colour and shadow intensity while the loader reports
 * ready. The shadow value computed there is kept in _shadow and read through Shadow.
 */
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class PrefabSurface : BaseSurface
	{
        public ResourceLoaderPrefab prefabLoader;
        /// <summary>
        /// Starts at 0.2, the low end of the 0.2 to 0.5 range that UpdateShadowIntensity writes, so
        /// Shadow has a value before the first update.
        /// </summary>
        private float _shadow = 0.2f;
        public float Shadow { get { return _shadow; } }
		
		/// <summary>
		/// Appends solarObject.tag to whatever sourcePath already holds, so "Prefabs" with tag
		/// "Moon" becomes "Prefabs/Moon" with the platform separator. A second call would append
		/// the tag again.
		/// </summary>
		protected override void ConfigureLoader()
		{
			// path
			prefabLoader.sourcePath = System.IO.Path.Combine(prefabLoader.sourcePath, solarObject.tag);
            prefabLoader.LoadingComplete = LoadingComplete;
		}

		protected override void Update()
		{
			base.Update();
            // Material values are written into prefabLoader.lodGameObject, so they are pushed only
            // once the loader is ready.
            if (prefabLoader.IsReady)
            {
                UpdateMaterial();
            }
		}

        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            Debug.Log("Prefab UnloadResources");
            prefabLoader.UnloadResources();
        }

        protected void LoadingComplete()
		{
            // The loaded prefab takes this surface's layer, so camera culling masks treat it like
            // the surface object.
            GameObjectExtensions.SetLayerRecursively(prefabLoader.lodGameObject, gameObject.layer);
            UpdateTransformation();
            // Pushing the matrix and material here gives the first rendered frame its values
            // instead of waiting for the next Update.
            UpdateMaterial();
		}

		protected override void UpdateTransformation()
		{
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetMatrix("mvp1", mvp1));
		}

		protected override void UpdateMaterial()
		{
			// update light
			Vector3D local_light = (SkyCore.navigator.Sun.position - solarObject.position).normalized;
			// The direction to the Sun is normalised in double precision and then turned into this
			// transform's local space, so _LightDir is relative to the object.
			Vector3 invert_light = this.transform.InverseTransformDirection((Vector3)local_light);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetVector("_LightDir", invert_light));
			
			// surface color and opacity
			Color mainColor = this.mainColor;
			// Opacity scales alpha first. For example, alpha 1 with opacity 0.8 gives 0.8, and an
			// InfoAnimationAlpha of 0.5 below brings it to 0.4.
			mainColor.a *= opacity;
			if (!solarObject.HasLandingMission(SkyCore.infoCamera.skyObject) && !solarObject.HasLandingMission(SkyCore.infoCamera.prevSkyObject))
			{
				// force surface alpha = 0 when there is not landing mission in or from current info mode
				mainColor.a *= solarObject.InfoAnimationAlpha;
            }
			UpdateColors(mainColor);

            UpdateShadowIntensity(solarObject.baseObject, SkyCore.skyViewer.ObserverCameraPosition);
		}

        protected void UpdateShadowIntensity(BaseSolarObject obj, Evrerel.Lib.Vector3D observer)
        {

            // increase shading intensity in info mode
            double tan = States.isInfoMode
                ? SkyCore.infoCamera.SmartTan(0.5)
                : SkyCore.skyViewer.UniversalTan;
            double dist = Vector3D.Distance(observer, obj.GetPosition(SkyCore.navigator));
            // The apparent size in pixels comes from the screen gap, the chosen tangent, the
            // body's radius and its distance from the observer.
            double objPixelSize = SkyUtils.PixelSizeByRadius(InfoCameraScript.ScreenGap(), tan, obj.Radius, dist);
            double missionDistance = InfoCameraScript.MagicMissionDistance;
            // Maps the pixel size linearly onto 0.2 to 0.5 and clamps it. A size of 1 gives 0.2,
            // and a size equal to MagicMissionDistance or larger gives 0.5. For example, with 101
            // and a size of 51, the ratio is 0.5 and the shadow is 0.35.
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((objPixelSize - 1) / (missionDistance - 1), 0, 1));
            // The shader gets the pair (shadow, 1 - shadow), for example (0.35, 0.65).
            Vector2 shadowIntensity = new Vector2(_shadow, 1 - _shadow);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetVector("_ShadowIntensity", shadowIntensity));
        }

        protected virtual void UpdateColors(Color color)
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => x.SetColor("_Color", color));
        }

        /// <summary>
        /// Readiness is the loader's. The setter is empty, so any assignment from a subclass has no
        /// effect.
        /// </summary>
        public override bool IsReady
		{
			get
			{
                return prefabLoader.IsReady;
			}
            protected set
            {
            }
		}
	}
}
