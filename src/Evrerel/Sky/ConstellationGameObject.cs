/*
 * Places a constellation's name object and its image around the navigator position and fades the
 * image, loading its mesh on demand. Create stores the constellation and calls UpdatePosition,
 * which orients this object from direction and angle and places the image relative to it using
 * imageDirection and scale. UpdateParameters moves the alpha toward the target visibility and
 * combines it with field-of-view brightness and the info fade into constellation.brightness. It
 * then calls SetImageState, which requests the mesh through LodResourceLoader while the image is
 * needed and drops it otherwise. The ImageLodMesh setter assigns the mesh to the filter and
 * toggles the image object.
 */
using UnityEngine;
using System;
using System.IO;

using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class ConstellationGameObject : SkyGameObject
	{
		protected Constellation constellation;

		public GameObject image;
		public MeshFilter imageMeshFilter;
		public MeshRenderer imageMeshRenderer;

		public static float MagicScaleMultiplyier = 10f;

		override public SkyObject SkyObject
		{
			get
			{
				return constellation;
			}
		}

		public virtual void Create(Constellation constellation)
		{
			this.constellation = constellation;
			name = constellation.name;

			UpdatePosition();
		}

		void OnDisable()
		{
			_alpha = 0f;
			constellation.brightness = 0f;
		}

		/// <summary>
		/// Each frame only the position is refreshed to follow the navigator. Rotation and image
		/// placement change only in UpdatePosition.
		/// </summary>
		void Update()
		{
			transform.localPosition = (Vector3)(constellation.direction * Constellation.MagicDistance + SkyCoreBase.NavigatorPosition);
		}

		public void UpdatePosition()
		{
			// LookRotation(d) times forward gives d as a unit vector.
			Vector3D directionLine = QuaternionD.LookRotation(constellation.direction) * Vector3D.forward;
			Vector3D imageDirectionLine = QuaternionD.LookRotation(constellation.imageDirection) * Vector3D.forward;
			Vector3D position = SkyCoreBase.NavigatorPosition;

			Vector3D nameCenterPoint = directionLine * Constellation.MagicDistance + position;

			Quaternion nameRotation = Quaternion.AngleAxis(constellation.angle, (Vector3)constellation.direction) * Quaternion.LookRotation((Vector3)constellation.direction);
			Quaternion imageRotation = Quaternion.AngleAxis(constellation.angle, (Vector3)constellation.imageDirection) * Quaternion.LookRotation((Vector3)constellation.imageDirection);

			transform.localPosition = (Vector3)nameCenterPoint;
			transform.localRotation = nameRotation;

			Vector3D imageCenterPoint = imageDirectionLine * Constellation.MagicDistance + position;
			// Expresses the offset between the two centers in this object's rotated frame by
			// undoing the name rotation. The image rotation below is handled the same way.
			image.transform.localPosition = Quaternion.Inverse(nameRotation) * (Vector3)(imageCenterPoint - nameCenterPoint);
			image.transform.localScale = Vector3.one * MagicScaleMultiplyier * constellation.scale;
			image.transform.localRotation = Quaternion.Inverse(nameRotation) * imageRotation;
		}

		public virtual void SetImageState(bool value) 
		{
			// A load starts only when no mesh is present, none is running and none has failed. A
			// failure sets imageLodError, and no later call retries.
			if (value && imageLodMesh == null && !imageLodLoading && !imageLodError) 
			{
				imageLodLoading = true;

				Action<LodResource<Mesh>> meshLodCompleteDelegate = meshRes =>
				{
					// Results that arrive after imageLodLoading was cleared are ignored.
					if (!imageLodLoading)
						return;

					if(meshRes == null){
						imageLodError = true;
						return;
					}
					ImageLodMesh = meshRes;
				};

				var work = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine("Constellations", constellation.model), null, meshLodCompleteDelegate, ResourceSourceType.UnityResource, null);
				// A load that finishes at once is delivered here directly.
				if (work.IsCompleted){
					meshLodCompleteDelegate(work.LoadedResource);
				}
			}

			if (!value) 
			{
				ImageLodMesh = null;
			}
		}

        private LodResource<Mesh> imageLodMesh;
		public virtual LodResource<Mesh> ImageLodMesh
		{
			get
			{
				return imageLodMesh;
			}
			set
			{
				// Assigning the same reference returns early, so the color is not reset.
				if (value == imageLodMesh)
					return;

				imageLodMesh = value;
				imageLodLoading = false;
				imageMeshFilter.mesh = value != null ? value.Asset : null;
				// A newly set mesh starts transparent until UpdateParameters applies a color.
				imageMeshRenderer.material.color = Color.clear;
				image.SetActive(value != null);
			}
		}
		public bool imageLodLoading = false;
		bool imageLodError = false;

		float _alpha = 0f;

		public void SetLodMesh(LodResource<Mesh> lodMesh, float alpha){
			ImageLodMesh = lodMesh;
			this._alpha = alpha;
		}

		public virtual void UpdateParameters(bool targetVisible, Color imageColor) 
		{
			// Alpha is held at 0 while the mesh is still loading, so the fade-in starts from zero
			// once it arrives.
			if (targetVisible && imageLodMesh == null) 
			{
				_alpha = 0;
			} 
			else 
			{
				// The step passed is at least 0.05, even at high frame rates.
				MathEx.go_to (ref _alpha, targetVisible ? 1 : 0, Mathf.Max(0.05f, Time.deltaTime));
			}

			var universalMagnitude = constellation.ScaleBrightness (SkyCoreBase.Viewer.UniversalFieldOfView);
			var globalFade = InfoState.infoFade;
			if (globalFade < 1 && InfoState.skyObject == constellation)
			{
				// When the info view shows this constellation, the magnitude is blended toward 1:
				// 0.4 with a fade of 0.5 gives 0.7. Other constellations are scaled by fade^4, so
				// a fade of 0.5 gives a factor of 0.0625.
				universalMagnitude = universalMagnitude * globalFade + 1 - globalFade;
			} else {
				universalMagnitude *= Mathf.Pow(globalFade, 4);
			}
			constellation.brightness = _alpha * universalMagnitude;

			// The image stays requested while it is still fading out.
			SetImageState(targetVisible || constellation.brightness > 0);

			if (image.activeSelf) 
			{
				// The alpha of the given color is scaled by the current brightness.
				imageColor.a *= constellation.brightness;
				imageMeshRenderer.material.SetColor("_Color", imageColor);
			}
		}
	}
}
