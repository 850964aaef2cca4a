/*
 * Draws a deep-space object as a mesh whose scale, rotation and colour follow its apparent pixel
 * size. Subclasses choose the mesh in LoadResources and may adjust brightnessCorrection before
 * Update runs.
 */
using UnityEngine;
using Evrerel.MathLib;
using static Evrerel.Sky.SkyCoreBase;

namespace Evrerel.Sky
{
    public class DeepSpaceModelGameObject : DeepSpaceGameObject
    {
        public MeshFilter meshFilter;
        protected LodResource<Mesh> lodMesh;

        public float pointSize = 18f; //point size of star
        public float fadeSizeRate = 4f;
        public float brightnessCorrection = 1f;

        protected override void Start()
        {
            base.Start();
            // Doubles the prefab scale; GalaxyGameObject halves it again.
            transform.localScale *= 2f;
            meshRenderer.material.SetFloat("_MinScale", StarsScript.MinRadius);
            meshRenderer.material.SetMatrix("_Rotation", Matrix4x4.identity);
        }

        protected override void Update()
        {
            base.Update();
            UpdateMatrix(ref mvp1, Vector3D.zero, transform.localToWorldMatrix, 0.5, 1.0);
            UpdateTransform(meshRenderer);

            float z = (Viewer.PixelSize(dso) - (fadePointColorRate + 1f) * dso.MinPixelSize) / dso.MinPixelSize; //pixelSize = 0 - 0.7071067811865475 - 1.4142135623730951

            // Mesh scale ramps over fadeSizeRate units of z. For example, with z = 2: 0.5 × 18
            // gives 9 × PixelScale(1).
            float starsRate = Mathf.Clamp01(z / fadeSizeRate);
            meshRenderer.material.SetFloat("_Scale", starsRate * pointSize * Utils.PixelScale(1));

            // The rotation is expressed relative to the viewer, so the shader sees the object as
            // the camera does.
            var targetRotation = QuaternionD.Inverse(Viewer.Rotation) * (QuaternionD)transform.rotation;
            meshRenderer.material.SetMatrix("_Rotation", Matrix4x4.TRS(Vector3.zero, (Quaternion)targetRotation, Vector3.one));

            float bodyRate = Mathf.Clamp01(z / fadeColorRate);
            bodyRate *= bodyOpacity;// star layers will be visible after bodyrate increasing higher than this layers opasity

            bool isSpecialObject = IsBusy(dso);

            float pointRate = (isSpecialObject ? 1f : Mathf.Clamp01((z + fadePointColorRate) / fadePointColorRate)) - bodyRate;

            // Only the body colour is scaled by brightnessCorrection; the point colour is not.
            UpdateColor(color, pointRate, bodyRate * brightnessCorrection);
        }
    }
}
