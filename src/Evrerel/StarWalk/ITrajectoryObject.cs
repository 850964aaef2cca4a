/*
 * An object whose trajectory position, shift and period come from a jd time, each optionally with
 * fixParents.
 */
using Evrerel.Lib;

namespace Evrerel.StarWalk
{
public interface ITrajectoryObject
{
    Vector3D TrajectoryPosition(double JD, bool fixParents);
    Vector3D TrajectoryPosition(double JD, bool fixParents, ref Vector3D shift);
    Vector3D TrajectoryShift(bool fixParents);
		double TrajectoryPeriod(bool fixParents);
		double TrajectoryJD();
}
}
