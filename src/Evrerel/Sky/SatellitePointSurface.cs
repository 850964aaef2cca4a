/*
 * Shows a satellite as a constant-size screen marker. Every frame it faces along the satellite's
 * direction from the viewer and rescales to keep the same apparent pixel size.
 */
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky {
public class SatellitePointSurface : SatelliteSurface {
    public float PixelSize {
        get { return 8f; }
    }
    
    void Start() {
        IsReady = true;
    }

    protected override void Update() {
        base.Update();
        UpdateMaterial();
    }

    private void UpdateMaterial() {
        // _Scale is the marker's fraction of screen height. For example, 8 px times pixel scale 2
        // on a 1000 px screen gives 0.016.
        meshRenderer.sharedMaterial.SetFloat("_Scale", (PixelSize * Utils.PixelScale(1)) / Screen.height);
    }
    
    public override void UpdateTransformation() {
        // Rotation and scale are set before the base call so that its matrix is built from them.
        transform.localRotation = (Quaternion)QuaternionD.LookRotation(satelliteObject.GetDirection(SkyCoreBase.Viewer), Vector3D.up);
        UpdateScale();
        base.UpdateTransformation();
    }
    
    private void UpdateScale() {
        // Size is the world radius that spans four times the satellite's PixelSize at its current
        // distance from the viewer.
        Size = SkyUtils.RadiusByPixelSize(SkyCoreBase.Viewer.Height, SkyCoreBase.Viewer.Tan, Vector3D.Distance(satelliteObject.position, SkyCoreBase.Viewer.Position), satelliteObject.PixelSize * 4);
        transform.localScale = Vector3.one * Size;
    }
}
}
