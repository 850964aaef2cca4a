/*
 * Places a constellation marker at a fixed distance from the observer, and loads, shows and fades
 * its image mesh. Create stores the constellation and lays out the marker and the image once.
 * After that, Update only re-centres the marker each frame. UpdateBrightness moves a per-object
 * alpha toward a target, writes the result into the constellation's brightness, and then requests
 * or releases the mesh through SetImageState. Every mesh change, from the loader callback or from
 * direct calls, goes through the ImageLodMesh setter.
 */
using System.IO;
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.StarWalk {
    public class ConstellationGameObject : SkyGameObject {
        protected Constellation constellation;

        public GameObject image;
		public MeshFilter imageMeshFilter = null;
        private LODMesh imageLodMesh = null;
        public bool imageLodLoading = false;
        private bool imageLodError = false;

        public static float MagicScaleMultiplyier = 10f;
        public static float MagicDistance = 40f;
        private float alpha = 0;

        public override SkyObject SkyObject {
            get {
                return constellation;
            }
        }

        public virtual void Create(Constellation constellation) {
            this.constellation = constellation;
            name = constellation.name;
            UpdatePosition();
        }

        /// <summary>
        /// Clearing alpha and brightness makes a re-enabled object fade in from zero.
        /// </summary>
        void OnDisable() {
            alpha = 0;
            constellation.brightness = 0;
        }

        void Update() {
            // Only the position is refreshed here, so the rotation and image layout from
            // UpdatePosition stay as they were.
            transform.localPosition = (Vector3)(constellation.direction * MagicDistance + SkyCore.navigator.GetObserverPosition());
        }

        public void UpdatePosition() {
            Vector3D constStar = QuaternionD.LookRotation(constellation.direction) * Vector3D.forward;
            Vector3D constName = QuaternionD.LookRotation(constellation.imageDirection) * Vector3D.forward;
            Vector3D center = SkyCore.navigator.GetObserverPosition();
            Vector3D starPos = constStar * MagicDistance + center;
            Quaternion starRot = Quaternion.AngleAxis((float)constellation.angle, (Vector3)constellation.direction) * Quaternion.LookRotation((Vector3)constellation.direction);
            Quaternion nameRot = Quaternion.AngleAxis((float)constellation.angle, (Vector3)constellation.imageDirection) * Quaternion.LookRotation((Vector3)constellation.imageDirection);
            transform.localPosition = (Vector3)starPos;
            transform.localRotation = starRot;
            Vector3D namePos = constName * MagicDistance + center;
            // The inverse of starRot expresses the world offset in the marker's local frame, so
            // the image's world position comes out at namePos.
            image.transform.localPosition = Quaternion.Inverse(starRot) * (Vector3)(namePos - starPos);
            image.transform.localScale = Vector3.one * MagicScaleMultiplyier * constellation.scale;
            image.transform.localRotation = Quaternion.Inverse(starRot) * nameRot;
        }

        public virtual void SetImageState(bool value) {
            // The guards allow one request at a time and never retry a load that failed.
            if (value && imageLodMesh == null && !imageLodLoading && !imageLodError) {
                imageLodLoading = true;
				LODResourceLoader.MainLoader.EnqueueLoadMeshAsync(
					Path.Combine("Constellations", constellation.model),
					null,
					(meshRes) => {
						// A result is dropped once imageLodLoading has been cleared, which the
						// setter does whenever it assigns a different mesh.
						if (!imageLodLoading) return;
						if (meshRes != null)
							ImageLodMesh = meshRes;
						else
							imageLodError = true;
					},
					LODResourceSourceTypes.StreamingAssetsAssetBundle
				);
            }
            if (!value)
                ImageLodMesh = null;
        }

        public virtual LODMesh ImageLodMesh {
            get {
                return imageLodMesh;
            }
            set {
                if (value == imageLodMesh)
                    return;
                imageLodMesh = value;
                imageLodLoading = false;
                imageMeshFilter.mesh = (value == null) ? null : value.Asset;
                // Color.clear hides a newly assigned mesh until UpdateBrightness sets its colour.
                imageMeshFilter.renderer.material.color = Color.clear;
                image.SetActive(value != null);
            }
        }

        public void SetLodMesh(LODMesh lodMesh, float alpha) {
            ImageLodMesh = lodMesh;
            this.alpha = alpha;
        }

        public virtual void UpdateBrightness(float target, Color imageColor) {
            // A full target with no mesh yet holds alpha at zero, so the fade starts only after
            // the mesh arrives.
            if (target == 1 && imageLodMesh == null)
                alpha = 0;
            else
                MathEx.go_to(ref alpha, target, Mathf.Max(0.05f, Time.deltaTime));
            float scale = constellation.ScaleBrightness;
            // While infoFade is below 1, the selected constellation blends toward full scale, so
            // infoFade 0.5 and scale 0.4 give 0.7. Every other constellation is multiplied by
            // infoFade to the fourth power, which is 0.0625 at 0.5.
            if (States.infoFade < 1 && SkyCore.infoCamera.skyObject == constellation)
                scale = scale * States.infoFade + 1 - States.infoFade;
            else
                scale *= Mathf.Pow(States.infoFade, 4f);
            constellation.brightness = alpha * scale;
            // The mesh stays requested while it is wanted or still visible, so it is released only
            // once brightness reaches zero.
            SetImageState(target > 0f || constellation.brightness > 0f);
            if (image.activeSelf) {
                imageColor.a *= constellation.brightness;
                image.renderer.material.SetColor("_Color", imageColor);
            }
        }
    }
}
