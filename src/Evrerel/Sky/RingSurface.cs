/*
 * Drives a planet's ring, turning it about its axis to face the sun and fading it in and out. Each
 * UpdateMaterial scales the material's alpha by the current AnimatedFloat value. Show and Hide
 * start fades from the current value, so a reversed fade continues smoothly. Hide deactivates the
 * object only when its fade finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class RingSurface : SolidSurface
	{
		private AnimatedFloat anim = new AnimatedFloat();
		public float animationTime = 0.35f;

		public RingSurface() : base()
		{
		}

		public override void Init(SolarObject solarObject)
		{
			base.Init(solarObject);
			anim.StartAnimation(1, 1, Curve.NonLinear);
		}

		public override void UpdateTransformation(Matrix4x4 mvp1)
		{
			transform.rotation = (Quaternion)solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);
			Vector3 localPosition = (Vector3)Objects.sun.position;
			Vector3 relativeToParentPosition = transform.InverseTransformPoint(localPosition);
			// Yaw of the sun around the ring axis in degrees; a sun at local (0, y, 1) gives
			// atan2(0,1) = 0, so 180.
			float angle = Mathf.Atan2(relativeToParentPosition.x,relativeToParentPosition.z) * Mathf.Rad2Deg + 180;
			// Stretches the shadow texture by the sun's elevation over the ring plane: height 1 at
			// horizontal distance 2 gives 0.75, and a sun in the plane is held at 0.1.
			float texScale = Mathf.Max(0.1f, (Mathf.Abs(relativeToParentPosition.y) / Mathf.Sqrt(relativeToParentPosition.z*relativeToParentPosition.z + relativeToParentPosition.x*relativeToParentPosition.x)) * 1.5f);
			transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
			meshRenderer.material.SetTextureScale ("_ShadowTex", new Vector2(1, texScale));
			BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, Vector3D.zero, true);
			this.mvp1 = mvp1;
			UpdateTransformation();
		}

		protected override void UpdateMaterial()
		{
			base.UpdateMaterial();
			if(anim.Processing)
			{
				Color c = meshRenderer.material.color;
				c.a *= anim.Update(Time.deltaTime);
				meshRenderer.material.color = c;
			}
		}

		protected override void ConfigureLoader()
		{
			lodLoader.NeededLOD = LODNumber;
			lodLoader.MaterialLoaded = LoadingComplete;
			lodLoader.texturesPath = Path.Combine(lodLoader.texturesPath, solarObject.tag);
			lodLoader.meshPath = Path.Combine(lodLoader.meshPath, solarObject.tag + "Rings");
			lodLoader.materialTextureNameParams = x => new Dictionary<string, LodMaterialTextureLoadParams>
			{
				{
					"Shadow",
					new LodMaterialTextureLoadParams
					{
						CustomFullName = LodResourceLoader.MainLoader.Helper.GetAssetBundleStreamingAssetsPath("PlanetRings/Shadow" + Math.Min(4, x).ToString("00"), typeof(Texture))
					}
				}
			};
		}

		protected override void Show()
		{
			if(!gameObject.activeSelf || anim.Processing)
			{
				OnShowDone();
				gameObject.SetActive(true);
				anim.StartAnimation(1, anim.Current, Curve.NonLinear, animationTime);
				// Clears a pending deactivation left by Hide, so a show that interrupts a fade-out
				// keeps the object active.
				anim.OnFinish = null;
				UpdateTransformation();
			}
			else
			{
				OnShowDone();
			}
		}

		protected override void Hide()
		{
			if(gameObject.activeSelf || anim.Processing)
			{
				// Reports the change at the start of the fade, not when it ends.
				if(VisibilityChangeFinished != null)
					VisibilityChangeFinished();
				anim.StartAnimation(0, anim.Current, Curve.NonLinear, animationTime);
				anim.OnFinish = () => gameObject.SetActive(false);
			}
			else
			{
				OnHideDone();
			}
		}
	}
}
