/*
 * IBodyMath gives a body's spin, equator orientation and position at a jd time, along with its
 * periods, size and valid date range. ReferenceFrame gives an orientation for each tjd time.
 */
using UnityEngine;
using Evrerel.Lib;

namespace Evrerel.Space
{
public interface IBodyMath 
{
    bool HasRotation();
    QuaternionD GetSpin(double jd);
    QuaternionD GetEquatorOrientation(double jd); 
    Vector3D GetPosition(double jd); 
    double GetOrbitPeriod();
    double GetOrbitSize();
    double GetRotationPeriod();
    bool Validate(double jd);
    double GetMaxValidDate();
    double GetMinValidDate();
}

public interface ReferenceFrame
{
    QuaternionD getOrientation(double tjd);
}
}
