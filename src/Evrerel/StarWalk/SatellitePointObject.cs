/*
 * Draws a satellite as a marker of fixed pixel size instead of a model. It reports ready as soon
 * as Start runs and faces along the satellite's direction. Each frame it rescales itself to match
 * a pixel size at the current distance.
 */
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SatellitePointObject : SatelliteSurface
    {
        public float PixelSize
        {
            get
            {
                return 8;
            }
        }

        void Start()
        {
            IsReady = true;
        }

        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            // The shader scale is normalised by screen height. For example, 8 px times a
            // PixelScale of 2 on a 1080-pixel screen gives about 0.0148.
            renderer.sharedMaterial.SetFloat("_Scale", PixelSize * Utils.PixelScale() / Screen.height);
        }

        public override void UpdateTransformation()
        {
            transform.localRotation = QuaternionD.LookRotation(satelliteObject.direction, Vector3D.up);
            UpdateScale();
            base.UpdateTransformation();
        }

        private void UpdateScale()
        {
            // Converts satelliteObject.PixelSize, multiplied by four, into a world radius at the
            // observer's distance.
            Size = SkyUtils.RadiusByPixelSize(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, Vector3D.Distance(satelliteObject.position, SkyCore.skyViewer.ObserverCameraPosition), satelliteObject.PixelSize * 4);
            transform.localScale = Vector3.one * Size;
        }
    }
}
