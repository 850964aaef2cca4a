/*
 * A rotation model gives spin and equator orientation at time t, plus a period.
 */
using Evrerel;
using Evrerel.Lib;

namespace Evrerel.Space.Planets.Celestia
{

	public interface RotationModel
    {
		
		QuaternionD ComputeSpin(double t);

		QuaternionD ComputeEquatorOrientation(double t);

		double Period {
			get;
		}
	}
}
