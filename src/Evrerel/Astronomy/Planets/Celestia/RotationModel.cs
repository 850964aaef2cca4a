/*
 * Declares a rotation model that gives a spin quaternion and an equator orientation quaternion for
 * a time t, plus a period.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SimpleJSON;

namespace Evrerel.Astronomy.Planets.Celestia
{
  public interface RotationModel
  {
    QuaternionD ComputeSpin(double t);
    QuaternionD ComputeEquatorOrientation(double t);
    double Period { get; }
  }
}
