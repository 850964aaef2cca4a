/*
 * Supplies a frame orientation equal to the body's equator orientation. That orientation is
 * evaluated at each requested Julian date, or held at one stored date when the frame is frozen.
 */
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
  public class BodyMeanEquatorFrame: ReferenceFrame {
    private IBodyMath _equatorObject;
    private double _freezeEpoch;
    private bool _isFrozen;

    public BodyMeanEquatorFrame(IBodyMath equatorObject, double freezeEpoch) {
      _equatorObject = equatorObject;
      _freezeEpoch = freezeEpoch;
      _isFrozen = true;
    }

    public BodyMeanEquatorFrame(IBodyMath equatorObject) {
      _equatorObject = equatorObject;
      _freezeEpoch = 2451545;
      _isFrozen = false;
    }

    public QuaternionD getOrientation(double tjd) {
      // A frozen frame ignores tjd, so every call returns the orientation for the same date.
      var t = _isFrozen ? _freezeEpoch : tjd;
      return _equatorObject.GetEquatorOrientation(t);
    }
  }
}
