/*
 * A fixed orbit that keeps its body at the origin at every date, with zero period and bounding
 * radius.
 */
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
	class SunOrbit : CachingOrbit
	{
		public SunOrbit () { }

		public override Vector3D computePosition(double jd) 
		{
			return Vector3D.zero;
		}

		public override double getPeriod() 
		{ 
			return 0.0;
		}

		public override double getBoundingRadius() 
		{
			return 0.0;
		}
	}
}
