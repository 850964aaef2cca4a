/*
 * Draws a planet's rings. Each transformation update turns a shadow texture toward the Sun, and an
 * AnimatedFloat fades the ring's alpha in and out. Init starts that animation at 1 with no
 * duration. Show and Hide restart it toward 1 or 0 from its current value, and UpdateMaterial
 * multiplies the material's alpha by it while it runs. ConfigureLoader adds a rings mesh path and
 * a "Shadow" texture chosen by LOD level.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
	public class RingSurface : SolidSurface
	{
		private  AnimatedFloat anim = new  AnimatedFloat();
		public float animationTime = 0.35f;

		public override void Init(SolarObject solarObject)
		{
			base.Init(solarObject);
			// Target and start are both 1 with zero duration, so the rings begin fully visible.
			anim.StartAnimation(1, 1, Curve.NonLinear, 0);
		}

		public override void UpdateTransformation(Matrix4x4 mvp1)
		{
			// The planet's rotation is set first only so that InverseTransformPoint below gives
			// the Sun in the ring plane's frame. The localRotation assigned afterwards replaces
			// it.
			transform.rotation = (Quaternion)solarObject.baseObject.GetLocalRotation(SkyCore.navigator.JD);

			// calculate texture scale in order to smooth the border between light and shadow
			Vector3 lightDir = (Vector3)SkyCore.objects.sun.position;

			// Transform the light position to local space 
			Vector3 localLight = transform.InverseTransformPoint(lightDir);

			// Rotation to the Sun: angle in [0, 360]
			float rotation = Mathf.Atan2(localLight.x, localLight.z)*180/Mathf.PI + 180;
			
			// 1.5 - presented best
			float textureScale = Mathf.Max(0.1f, Mathf.Abs(localLight.y) / Mathf.Sqrt(localLight.z * localLight.z + localLight.x * localLight.x) * 1.5f);
			// Atan2(x, z) in degrees plus 180 gives 0 to 360. For example, the Sun at local (1, 0,
			// 0) gives 90 + 180 = 270, so the ring turns about its up axis to face the Sun.
			transform.localRotation = Quaternion.AngleAxis(rotation, Vector3.up);
			// Only the V axis of _ShadowTex is scaled, by |y| over the horizontal distance times
			// 1.5, with a floor of 0.1. The Sun 10 units out and 2 above gives 0.2 * 1.5 = 0.3.
			renderer.material.SetTextureScale("_ShadowTex", new Vector2(1, textureScale));

			// mvp1
			BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, Vector3D.zero, true);
			// Matrix4x4 is a struct passed by value, so the result of CalculateMatrix is copied
			// back to the field here.
			this.mvp1 = mvp1;

			UpdateTransformation();
		}

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();
			// Alpha is scaled only while the fade runs. Afterwards the colour stays as
			// base.UpdateMaterial left it.
			if (anim.Processing)
			{
				Color newColor = renderer.material.color;
				newColor.a *= anim.Update(Time.deltaTime);
				renderer.material.color = newColor;
			}
		}
		
		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();
			lodLoader.meshPath = Path.Combine(lodLoader.meshPath, solarObject.tag+"Rings");
			/// modify Material Texture Parameters
			lodLoader.materialTextureNameParams = x =>
			{
				Dictionary<string, LODMaterialTextureLoadParams> res = new Dictionary<string, LODMaterialTextureLoadParams>();
				// The LOD level picks the texture name, capped at 4 and padded to two digits:
				// level 2 gives "PlanetRings/Shadow02" and level 7 gives "PlanetRings/Shadow04".
				res.Add("Shadow", new LODMaterialTextureLoadParams { StreamingAssetsAssetBundlePath = LODResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("PlanetRings/Shadow"+Math.Min(4, x).ToString("00"), typeof(Texture)) });
				return res;
			};
		}
		
		protected override void Show()
		{
			// Already visible with no fade running: report done and keep the current state.
			if (gameObject.activeSelf && !anim.Processing)
			{
				OnShowDone();
				return;
			}

			OnShowDone();
			
			gameObject.SetActive(true);
			anim.StartAnimation(1, anim.Current, Curve.NonLinear, animationTime);

			// Clearing OnFinish stops the deactivation set by an earlier Hide from firing once
			// this fade-in runs.
			anim.OnFinish = null;
			UpdateTransformation();
		}

		protected override void Hide()
		{
			// Already hidden with no fade running: report done. Otherwise VisibilityChangeFinished
			// is raised at once, and the object is deactivated only when the fade to 0 ends.
			if (!gameObject.activeSelf && !anim.Processing)
			{
				OnHideDone();
				return;
			}

			// rise visibility change event
			if (VisibilityChangeFinished != null)
			{
				VisibilityChangeFinished();
			}
			
			anim.StartAnimation(0, anim.Current, Curve.NonLinear, animationTime);
			anim.OnFinish = () =>
			{
				gameObject.SetActive(false);
			};
		}
	}
}
