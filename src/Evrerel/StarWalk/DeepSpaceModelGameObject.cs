/*
 * Renders a deep-space object as a mesh whose point scale grows with the object's on-screen size,
 * while its colour crossfades between point and body. Each frame it pushes that scale and the
 * object's rotation relative to the viewer into the material. brightnessCorrection scales only the
 * body weight, so a subclass can set it before calling Update.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class DeepSpaceModelGameObject : DeepSpaceGameObject
    {
        public MeshFilter meshFilter;
        protected LODMesh lodMesh;
        public float pointSize = 18;
        public float fadeSizeRate = 4;
        public float brightnessCorrection = 1;

        protected override void Start()
        {
            base.Start();
            // Doubles the scale after base setup; GalaxyGameObject halves it back.
            this.transform.localScale *= 2;
            this.renderer.material.SetFloat("_MinScale", StarsScript.MinRadius);
            this.renderer.material.SetMatrix("_Rotation", Matrix4x4.identity);
        }

        protected override void Update()
        {
            base.Update();

            SkyCore.UpdateMatrix(ref mvp1, Evrerel.Lib.Vector3D.zero, this.transform.localToWorldMatrix, 0.5, 1);

            UpdateTransform(this.renderer);

            float pixelSize = dso.PixelSize;
            float br = (pixelSize - (this.fadePointColorRate + 1) * dso.MinPixelSize) / dso.MinPixelSize;

            // The point scale ramps linearly from 0 to the full pointSize over fadeSizeRate units
            // of br; e.g. br 2 with fadeSizeRate 4 gives half size.
            float pointByPixelSize = Mathf.Clamp01(br / fadeSizeRate);
            this.renderer.material.SetFloat("_Scale", pointByPixelSize * pointSize * Utils.PixelScale(1));

            // The inverse viewer rotation times the object's rotation gives the orientation in
            // view space for the shader.
            Evrerel.Lib.QuaternionD q = Evrerel.Lib.QuaternionD.Inverse(SkyCore.skyViewer.Rotation) * (Evrerel.Lib.QuaternionD)this.transform.rotation;
            this.renderer.material.SetMatrix("_Rotation", Matrix4x4.TRS(Vector3.zero, (Quaternion)q, Vector3.one));

            float bodyByPixelSize = Mathf.Clamp01(br / fadeColorRate);
            bodyByPixelSize *= bodyOpacity;
            bool busy = SkyCore.IsBusy(this.dso);
            // The variable is reused here for the colour weight, after its scale value has already
            // been sent to the material.
            pointByPixelSize = (busy ? 1 : Mathf.Clamp01((br + this.fadePointColorRate) / this.fadePointColorRate)) - bodyByPixelSize;
            UpdateColor(color, pointByPixelSize, bodyByPixelSize * brightnessCorrection);
        }
    }
}
