/*
 * Declares how a body reports its spin, equator orientation, position and orbit size and period
 * for a time argument jd, together with a rotation period, a curvature and a date window.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SimpleJSON;
using Evrerel.MapsService.GoogleMaps;

namespace Evrerel.Astronomy
{
  public interface IBodyMath
  {
    bool HasRotation();
    QuaternionD GetSpin(double jd);
    QuaternionD GetEquatorOrientation(double jd);
    Vector3D GetPosition(double jd);
    double OrbitPeriod(double jd);
    double OrbitSize(double jd);
    double Curvature { get; }
    bool Validate(double jd);

    /// <summary>
    /// Cache can be set as well as read, so an OrbitCache can be attached to the body from outside.
    /// </summary>
    OrbitCache Cache { get; set; }

    double RotationPeriod { get; }
    double MaxValidDate { get; }
    double MinValidDate { get; }
  }
}
