/*
 * Computes a body's position from an elliptical orbit whose elements can change with time. Before
 * each evaluation, GetPosition overwrites the working orbit's elements with the values of
 * whichever delegates are set; unset delegates leave the current element values in place. An
 * optional epoch list, assigned or built by CalculateDynamicPeriods, splits time into revolutions.
 * GetPosition and OrbitPeriod take the segment that contains the date and use its start and length
 * as epoch and period. Positions and sizes share one scale factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
  public class DynamicEllipseBodyMath: BaseBodyMath {
    public delegate double GetInclinationDelegate(double jd);
    public delegate double GetAscendingNodeDelegate(double jd);
    public delegate QuaternionD GetPlaneRotationDelegate(double jd);
    public delegate double GetPericenterDelegate(double jd);
    public delegate double GetArgPeriapsisDelegate(double jd);
    public delegate double GetEccentricityDelegate(double jd);
    public delegate double GetMeanAnomalyInEpochDelegate(double jd);
    public delegate Vector3D GetCorrectionDelegate(double jd);

    /// <summary>
    /// Working orbit that GetPosition overwrites element by element on every call.
    /// </summary>
    private Planets.Celestia.EllipticalOrbit _work;
    public GetInclinationDelegate GetInclination;
    public GetAscendingNodeDelegate GetAscendingNode;
    public GetPlaneRotationDelegate GetPlaneRotation;
    public GetPericenterDelegate GetPericenter;
    public GetArgPeriapsisDelegate GetArgPeriapsis;
    public GetEccentricityDelegate GetEccentricity;
    public GetMeanAnomalyInEpochDelegate GetMeanAnomalyInEpoch;


    public GetCorrectionDelegate GetCorrection;

    public DynamicEllipseBodyMath(Planets.Celestia.EllipticalOrbit orbit, ReferenceFrame orbitFrame) {
      _work = new Planets.Celestia.EllipticalOrbit(orbit);
      _orbitFrame = orbitFrame;
      // Bounding radius scaled by the same factor that GetPosition applies to positions and
      // OrbitSize applies to sizes.
      orbitSize = orbit.getBoundingRadius() * 0.0001569612305760477;
    }

    public override Vector3D GetPosition(double jd) {
      #region Обновление величин
      if (GetInclination != null) {
        _work.inclination = GetInclination(jd);
        _work.RefreshPlaneRotation();
      }
      if (GetAscendingNode != null) {
        _work.ascendingNode = GetAscendingNode(jd);
        _work.RefreshPlaneRotation();
      }
      // Applied after inclination and node, so a set GetPlaneRotation replaces the rotation those
      // two just refreshed.
      if (GetPlaneRotation != null) {
        _work.orbitPlaneRotation = GetPlaneRotation(jd);
      }
      if (GetPericenter != null) {
        _work.pericenterDistance = GetPericenter(jd);
      }
      if (GetArgPeriapsis != null) {
        _work.argOfPeriapsis = GetArgPeriapsis(jd);
      }
      if (GetEccentricity != null) {
        _work.eccentricity = GetEccentricity(jd);
      }
      if (GetMeanAnomalyInEpoch != null) {
        _work.meanAnomalyAtEpoch = GetMeanAnomalyInEpoch(jd);
      }
      if (_epoches != null && _epoches.Count > 1) {
        // Example with epochs [0, 10, 25]: jd 12 gives index 1, epoch 10 and period 15. jd 30
        // gives index 2 and epoch 25, and the clamp to Count - 2 reuses the last segment's length
        // of 15.
        var i = EpochIndex(jd);
        _work.epoch = _epoches[i];
        i = System.Math.Min(i, _epoches.Count - 2);
        _work.period = _epoches[i + 1] - _epoches[i];
      }


      #endregion

      var v = _work.positionAtTime(jd) * 0.0001569612305760477;
      var q = _orbitFrame.getOrientation(jd);
      // Rotates out of the orbit frame by the conjugate orientation; the x axis is then mirrored.
      v = QuaternionD.Conjugate(q) * v;
      // меняем x на -x
      v.x = -v.x;

      if (GetCorrection != null)
        v += GetCorrection(jd);

      

      return v;
    }

    private List<double> _epoches;
    public List<double> Epoches { get { return _epoches; } set { _epoches = value; } }

    public int EpochIndex(double jd) {
      // Returns the last index whose epoch is at or before jd, or 0 when jd precedes the first
      // epoch. The list must be non-null and non-empty.
      if (jd <= _epoches[0]) return 0;
      if (jd >= _epoches[_epoches.Count - 1]) return _epoches.Count - 1;
      for (int i = _epoches.Count - 1; i >= 0; i--) {
        if (_epoches[i] <= jd) return i;
      }
      return 0;
    }

    public override double OrbitPeriod(double jd) {
      if (_epoches != null && _epoches.Count > 1) {
        var i = System.Math.Min(EpochIndex(jd), _epoches.Count - 2);
        return _epoches[i + 1] - _epoches[i];
      } else {
        return _work.period;
      }
    }

    public override double OrbitSize(double jd) {
      var p = GetPericenter == null ? _work.pericenterDistance : GetPericenter(jd);
      var e = GetEccentricity == null ? _work.eccentricity : GetEccentricity(jd);
      // p(1+e)/(1-e) is the apocentre distance for pericentre p, so p 1 and e 0.5 give 3 before
      // scaling. An e of 1 divides by zero.
      return p * (1 + e) / (1 - e) * 0.0001569612305760477;
    }

    public double CalculateDynamicPeriods(double fromJD, double toJD) {
      _epoches = new List<double>();
      _epoches.Add(fromJD);
      var e = GetEccentricity == null ? _work.eccentricity : GetEccentricity(fromJD);
      var p = GetPericenter == null ? _work.pericenterDistance : GetPericenter(fromJD);
      // l is the semi-major axis at fromJD, the reference against which _work.period is rescaled.
      var l = p / (1 - e);

      double t = fromJD;
      while (t < toJD) {
        e = GetEccentricity == null ? _work.eccentricity : GetEccentricity(t);
        p = GetPericenter == null ? _work.pericenterDistance : GetPericenter(t);
        var l1 = p / (1 - e);
        // Period scales with the axis ratio to the power 1.5, so period 100 with l1/l of 1.21
        // gives 133.1.
        var per1 = _work.period * System.Math.Pow(l1 / l, 1.5);
        // Stops once less than half a revolution remains. If toJD is not after fromJD, the list
        // holds only fromJD, and fromJD is returned.
        if (toJD - t < per1 / 2) {
          break;
        }
        t += per1;
        _epoches.Add(t);
      }
      return t;
    }

  }
}
