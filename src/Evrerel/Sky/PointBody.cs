/*
 * Scales a point-rendered body to the viewer's surface radius for its solar object, recomputing
 * only when the cache reports a change.
 */
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky {
public class PointBody : BaseBody {

    private Cache<SolarObject, int, float> _scaleCached = new Cache<SolarObject, int, float>(
        (x, _) => (float) SkyCoreBase.Viewer.SurfaceRadius(x));

    protected override void UpdateScale() {
        // Comets never get their scale set here.
        if (_scaleCached.IsNew(solarObject, 0) &&
            solarObject.type != SkyObjectType.Comet) {
            transform.localScale = Vector3.one * _scaleCached.CachedData(solarObject, 0);
        }
    }
}
}
