/*
 * Sets up a star-field material for drawing each frame. It passes opacity, scale, radius bounds,
 * colour and a limit into shader properties, along with a repeating time value. An optional
 * callback can then set extra parameters.
 */
using UnityEngine;

using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class StarMesh : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance and multiplied into each mesh's alpha. Only meshes named Stars0
		/// or Stars1 refresh it, and only while it is below 1.
		/// </summary>
		public static float infoFade = 1f;

		public Material material;
		public MeshRenderer meshRenderer;
		public float scale = 1f;
		public float limit = 20f;
		public delegate void SetAdditionalParamsDelegate(StarMesh who);
		public SetAdditionalParamsDelegate SetAdditionalParams;

		float alpha = 1f;
		public float Alpha
		{
			get { return alpha; }
			// An alpha of zero or less deactivates the object, so Update stops running until a
			// positive value reactivates it.
			set 
			{ 
				alpha = value;
				if (alpha <= 0)
				{
					if (gameObject.activeSelf)
						gameObject.SetActive(false);
				}
				else if (!gameObject.activeSelf)
					gameObject.SetActive(true);
			}
		}

		void Awake()
		{
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer == null)
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			
			meshRenderer.material = material;
		}
	
		void Update()
		{
			if (StarMesh.infoFade < 1)
			{
				if (InfoState.skyObject != null 
				    && InfoState.skyObject.type == SkyObjectType.Constellation)
				{
					if (name == "Stars0" || name == "Stars1")
						infoFade = InfoState.infoFade;
				}
			}
			meshRenderer.material.SetFloat("_Alpha", alpha * infoFade);
			meshRenderer.material.SetFloat("_Scale", scale);
			meshRenderer.material.SetFloat("_MinRadius", StarsScript.MinRadius);
			meshRenderer.material.SetFloat("_MaxRadius", StarsScript.MaxRadius);
			meshRenderer.material.SetColor("_Color", VisualState.GetColorByKey("object", null));
			meshRenderer.material.SetFloat("_Limit", limit);

			// Builds a triangle wave from real time. For example, time 3.25 gives 6.5, then
			// |6.5-10|+1 = 4.5, which is split into 4 and 0.5.
			float t = (float)System.Math.Abs(MathEx.Remainder(Time.realtimeSinceStartup * 2d, 20d) - 10) + 1;
			float intPart = Mathf.Floor(t);
			float fracPart = t - intPart;
			meshRenderer.material.SetFloat("_IntTime", intPart);
			meshRenderer.material.SetFloat("_FracTime", fracPart);

			if (SetAdditionalParams != null)
				SetAdditionalParams(this);
		}
	}
}
