/*
 * Declares a frame that returns a double-precision orientation quaternion for a time value tjd.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SimpleJSON;

namespace Evrerel.Astronomy
{
  public interface ReferenceFrame
  {
    QuaternionD getOrientation(double tjd);
  }
}
