/*
 * Body for full solar objects. It scales to the viewer's surface radius for the object, rotates by
 * the base object's local rotation at the current Julian date, and loads resources only while
 * visible.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class SolarBody : BaseBody {

    protected override void Update() {
        base.Update();
        // Resources are requested only for visible bodies, after the base update has run.
        if (!IsVisible)
            return;
        LoadResources();
    }

    protected override void UpdateScale() {
        transform.localScale = Vector3.one * (float)SkyCoreBase.Viewer.SurfaceRadius(solarObject);
    }

    public override void UpdateTransformation() {
        transform.localRotation = (Quaternion)solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD);
        base.UpdateTransformation();
    }
}
}
