/*
 * Places a body on the line through a smaller body's cached position, scaled by a factor fixed at
 * construction from a mass ratio and a point number and optionally shifted by GetDeviation. Period
 * follows the smaller body, and size scales like position.
 */
using System;

namespace Evrerel.Astronomy
{
	public class LagrangeBodyMath : BaseBodyMath
	{
		public delegate Evrerel.MathLib.Vector3D GetDeviationDelegate(double jd);

		public static double EarthToSunMassRatio = 3.0032888285434113e-06;

		public GetDeviationDelegate GetDeviation;

		IBodyMath bigBody;
		IBodyMath smallBody;
		double posCoef;

		public LagrangeBodyMath(IBodyMath bigBody, IBodyMath smallBody, double massRatio, double radiusCorr = 1.0, int number = 1)
		{
			this.bigBody = bigBody;
			this.smallBody = smallBody;

			posCoef = PosCoef(massRatio, number) * radiusCorr;
		}

		public override Evrerel.MathLib.Vector3D GetPosition(double jd)
		{
			var pos = smallBody.Cache.GetPositionFromCache(jd) * posCoef;
			if (GetDeviation != null)
				pos += GetDeviation(jd);
			return pos;
		}

		public override double OrbitPeriod(double jd)
		{
			return smallBody.OrbitPeriod(jd);
		}

		public override double OrbitSize(double jd)
		{
			return smallBody.OrbitSize(jd) * posCoef;
		}

		/// <summary>
		/// With μ = massRatio/(1+massRatio), number 1 gives 1 − (μ/3)^(1/3), 2 gives 1 +
		/// (μ/3)^(1/3), 3 gives the negative −(1 + 5μ/12), and any other number gives 1. For
		/// EarthToSunMassRatio, (μ/3)^(1/3) ≈ 0.0100, so point 1 gives about 0.990 and point 2
		/// about 1.010.
		/// </summary>
		public static double PosCoef(double massRatio, int number)
		{
			double coef = massRatio / (1.0 + massRatio);
			if (number == 1)
				return 1.0 - Math.Pow(coef / 3.0, 1.0 / 3.0);
			else if (number == 2)
				return 1.0 + Math.Pow(coef / 3.0, 1.0 / 3.0);
			else if (number == 3)
				return -(1.0 + coef * 5.0 / 12.0);
			return 1.0;
		}

		public Evrerel.MathLib.Vector3D LissajoisDeviation(double jd, double fromJD, double period, double amplitude, double phaseDeg = 0.0, double kY = 1.1, double kZ = 1.3, double cZ = 0.1)
		{
			// +1 when posCoef exceeds 1 (point 2), −1 for points 1 and 3, so P is flipped toward
			// the origin for those.
			var sign = Math.Sign(posCoef - 1.0);

			Evrerel.MathLib.Vector3D P;
			var v = smallBody.GetPosition(jd);
			P = sign * v.normalized;

			var a = (jd - fromJD) * 2.0 * Math.PI / period;
			var b = phaseDeg * Evrerel.MathLib.MathEx.Deg2Rad;
			var q = new Evrerel.MathLib.Vector3D(-Math.Sin(a + b), Math.Cos(kY * a + b), cZ * Math.Cos(kZ * a));
			return amplitude * (Evrerel.MathLib.QuaternionD.LookRotation(P, Evrerel.MathLib.Vector3D.up) * q);
		}
	}
}
