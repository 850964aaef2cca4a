/*
 * Describes a fixed sky marker and drives the scene object that draws it. Orville's direction is
 * set once from constructor rotations. Its Update places it 250 units along that direction from
 * the navigator and blends its orientation toward the viewer according to InfoState.infoFade.
 * OrvilleGameObject loads a model prefab, then each frame copies Orville's position, rotation and
 * scale onto its transform and refreshes a projection matrix for the model's material.
 */
using System;
using Evrerel.MathLib;

using UnityEngine;

namespace Evrerel.Sky
{
	public class Orville: SkyObject, IInfoObject
	{
		private Quaternion _rotation;
		private Vector3 _scale;
		private float _surfaceRadius;
		Vector3 direction;
		float _distance;
		Quaternion _directionRotation;
		Quaternion _modelRotation;
		Quaternion _infoRotation;
		
		public Orville()
			: base()
		{
			_surfaceRadius = 0.25f;
			_distance = 50f*5;
			_directionRotation = Quaternion.Euler(-62.5f, -18, 18);
			_modelRotation = Quaternion.LookRotation((new Vector3(-1, 0, -1)).normalized, (new Vector3(0, 1, -1)).normalized);
			_infoRotation = Quaternion.LookRotation((new Vector3(-1, -0.5f, -1)).normalized, (new Vector3(-0.5f, 1, -1)).normalized);
			
			name = "Orville";
			_scale = Vector3.one * _surfaceRadius;
			direction = _directionRotation * Vector3.forward;
		}
		
		public override SkyObjectType type
		{
			get { return SkyObjectType.UFO; }
		}
		public override double SurfaceRadius
		{
			get { return _surfaceRadius; }
		}
		public Quaternion rotation
		{
			get
			{
				return _rotation;
			}
		}
		public Vector3 scale
		{
			get
			{
				return _scale;
			}
		}
		public void Update(Vector3D navigatorPosition, QuaternionD navigatorRotation, IViewer viewer)
		{
			float infoFade = InfoState.infoFade;
			// A near-zero fade leaves rotation and position as they were after the last call.
			if (infoFade <= 1e-6f)
				return;
			Quaternion directionRotation = _directionRotation * _modelRotation;
			// Lerp with t = infoFade: at 0.25 the rotation lies a quarter of the way from the
			// viewer-relative pose (viewer rotation times _infoRotation) to the fixed pose; at 1
			// or more the fixed pose is used as is.
			if (infoFade < 1)
				directionRotation = Quaternion.Lerp((Quaternion)viewer.Rotation * _infoRotation, directionRotation, infoFade);
			_rotation = directionRotation;
			position = direction * _distance + navigatorPosition;
		}
		
		public override Vector3D GetDirection(Vector3D from)
		{
			return direction;
		}
		
		public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
		{
			return 0f;
		}
		
		/// <summary>
		/// Example: on a 1920x1080 screen k = 1.5 * 1920 / 1080 ≈ 2.67, so from 250 units away with
		/// radius 0.25 the result is atan2(0.667, 250) ≈ 0.153 degrees; wider aspect ratios enlarge
		/// it.
		/// </summary>
		public override double TargetFov(Vector3D from, double JD)
		{
			double k = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
			return Math.Atan2(k * SurfaceRadius, Vector3D.Distance(position, from)) * 180 / Math.PI;
		}

		public override string tag
		{
			get { return "Orville"; }
		}

		public string galleryTag
		{
			get
			{
				return tag;
			}
		}

		public bool Allowed3D
		{
			get
			{
				return true;
			}
		}

		public string[] GetFactsIdentifiers()
		{
			return new string[] { tag };
		}

		public string GetFiguresKind()
		{
			return "Orville";
		}

		public string GetInfographicsKind()
		{
			return null;
		}

		public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
		{
			// For key Size this looks up Size_TAG_VALUE_Orville in the info table; getting the key
			// itself back counts as no entry and yields null.
			string qualifiedKey = key + "_TAG_VALUE_" + tag;
			string ret = Localization.Localize(qualifiedKey, "info");
			if (qualifiedKey != ret)
				return ret;
			return null;
		}

		public bool AtlasAvailability
		{
			get
			{
				return false;
			}
		}

		public System.Collections.Generic.List<string> Missions
		{
			get
			{
				return null;
			}
		}
		
		public override Texture Icon
		{
			get
			{
				string suffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
				return Resources.Load("Textures/Interface/Search/Other/Orville" + suffix) as Texture;
			}
		}
	}
	
	public class OrvilleGameObject : MonoBehaviour
	{
        private GameObject orvilleModelGameObject;
        private Renderer orvilleModelRenderer;

        [SerializeField]
        private PrefabResourceLoaderObject prefabLoader;

        protected Matrix4x4 mvp1 = Matrix4x4.identity;
		
		void Awake()
		{
            name = "Orville";
			
			// The callback is set before loading starts, so a completion reported during
			// LoadResources still reaches LoadingComplete.
			prefabLoader.LoadingComplete = LoadingComplete;
			prefabLoader.LoadResources();
		}

        private void Update()
        {
            UpdateOrville();
        }

        private void UpdateOrville()
        {
            Orville orville = Objects.Instance.orville;
            if (orville == null)
                return;
            // Both guards must pass before the model fields, filled in LoadingComplete, are read
            // below.
            if (!prefabLoader.IsReady)
                return;
            transform.localPosition = (Vector3)orville.position;
            transform.localRotation = orville.rotation;
            transform.localScale = orville.scale;
            // deltaPos is the gap between Orville's sky position and the model's world position;
            // the viewer position is shifted by it before UpdateMatrix.
            Vector3D deltaPos = orville.position - orvilleModelGameObject.transform.position;
			double distanceWorld = Vector3D.Distance(orville.position, SkyCoreBase.Viewer.Position);
            double surfaceRadius = SkyCoreBase.Viewer.SurfaceRadius(orville);
            double d = distanceWorld - surfaceRadius;
            double radiusWorld = 2 * surfaceRadius;

            SkyCoreBase.UpdateMatrix(ref mvp1, SkyCoreBase.Viewer.Position - deltaPos, orvilleModelGameObject.transform.localToWorldMatrix, d, radiusWorld);
            UpdateTransform(orvilleModelRenderer);
        }
		
		void LoadingComplete(int lod)
		{
			prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            // The loaded prefab must have a child at Orville_01; its renderer is the one that
            // receives mvp1.
            orvilleModelGameObject = prefabLoader.lodGameObject.transform.FindChild("Orville_01").gameObject;
            orvilleModelRenderer = orvilleModelGameObject.GetComponent<Renderer>();
            // Writing to sharedMaterial changes the material for every renderer that shares it.
            orvilleModelRenderer.sharedMaterial.SetVector("_LightDir", new Vector4(0, 0, 1, 0));
            UpdateOrville();
        }

        protected void UpdateTransform(Renderer r)
        {
            if (SkyCoreBase.ProjectionHighQuality)
            {
                // Renderer.material gives this renderer its own material instance; without
                // high-quality projection, mvp1 is computed but not sent.
                r.material.SetMatrix("mvp1", mvp1);
            }
        }
	}
}
