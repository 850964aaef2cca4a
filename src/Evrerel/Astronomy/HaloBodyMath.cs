/*
 * Places a body on a circle that lies in the plane perpendicular to the parent's position vector.
 * The circle is centred on that vector scaled by centerCoef - 1, and the body moves uniformly in
 * angle from epochJD plus phase.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
  /// <summary>
  /// Создает ореол вокруг объекта parentBody.
  /// </summary>
  public class HaloBodyMath: BaseBodyMath {
    public delegate double GetRadiusDelegate(double jd);
    public delegate double GetCenterDelegate(double jd);

    private IBodyMath parentBody;
    private double centerCoef;
    private double radius;
    private double period;
    private double phase;
    private double epochJD;

    public GetRadiusDelegate GetRadius;
    public GetCenterDelegate GetCenter;

    public HaloBodyMath(IBodyMath parentBody, double epochJD, double centerCoef, double radius, double period, double phase) {
      this.parentBody = parentBody;
      this.epochJD = epochJD;
      this.centerCoef = centerCoef;
      this.radius = radius;
      this.period = period;
      this.phase = phase;
      // A negative period runs the angle backwards, so only its magnitude is reported as the orbit
      // period.
      orbitPeriod = System.Math.Abs(period);
      orbitSize = radius;
      minValidDate = parentBody.MinValidDate;
      maxValidDate = parentBody.MaxValidDate;
      curvature = 1E4;
    }

    public override Vector3D GetPosition(double jd) {
      var parentPosition = parentBody.GetPosition(jd);
      var n0 = parentPosition.normalized;
      var q0 = QuaternionD.LookRotation(n0, (Vector3D)UnityEngine.Vector3.up);
      var a = 2 * System.Math.PI * (jd - epochJD) / period + phase;
      a = MathEx.Remainder(a, 2 * System.Math.PI);
      // Direction in the rotated x-y plane; LookRotation points z along the parent direction, so
      // the circle stays perpendicular to it.
      var d = new Vector3D(-System.Math.Sin(a), System.Math.Cos(a), 0);
      var r = radius;
      if (GetRadius != null)
        r = GetRadius(jd);
      var coef = centerCoef;
      if (GetCenter != null)
        coef = GetCenter(jd);
      // A centre coefficient of 1 puts the circle's centre at the origin, and 2 puts it at the
      // parent's position.
      var p = parentPosition * (coef - 1) + q0 * d * r;
      return p;
    }
  }
}
