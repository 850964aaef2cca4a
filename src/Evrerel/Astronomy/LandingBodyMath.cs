/*
 * Moves a body from a starting state down to a landing point between startJD and finishJD, and
 * holds it there afterwards. Each constructor first fixes the landing direction lp and height h1,
 * then start direction sp, heights, rates and turn angle, and calls FinishInit last. GetPosition
 * replays the LaunchBodyMath height and angle profiles on the remaining time and blends in a
 * correction rotation.
 */
using System;

namespace Evrerel.Astronomy
{
	// Посадка

	public class LandingBodyMath : BaseBodyMath
	{
		double startJD;
		double finishJD;
		Evrerel.MathLib.Vector3D landingPos;
		Evrerel.MathLib.Vector3D landingAxis;
		double dx;
		double angle;

		double dh;
		double h0;
		double h1;

		Evrerel.MathLib.Vector3D sp; // начальное положение, в данном случае уже умноженное на высоту
		Evrerel.MathLib.Vector3D lp; // итоговое положение на поверхности

		// Для компенсации неточностей
		Evrerel.MathLib.QuaternionD corr;

		public LandingBodyMath(IBodyMath parent, IBodyMath from, Evrerel.MathLib.Vector3D landingLonLatAlt, double startJD, double finishJD)
		{
			// Точка посадки
			var l = Evrerel.MathLib.MathEx.LonLatDegToDecart(landingLonLatAlt.x, landingLonLatAlt.y);
			var localRot = LaunchBodyMath.LocalRotation(parent, finishJD);
			lp = localRot * l;

			h1 = landingLonLatAlt.z;
			landingPos = lp * h1;

			FinishInitFrom(parent, from, startJD, finishJD);
		}

		public LandingBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double startJD, double finishJD)
		{
			// Here the touchdown point is the other body's offset from parent at finishJD.
			landingPos = next.Cache.GetRealPositionFromCache(finishJD) - parent.Cache.GetRealPositionFromCache(finishJD);
			h1 = landingPos.magnitude;
			lp = landingPos / h1;

			FinishInitFrom(parent, from, startJD, finishJD);
		}

		public LandingBodyMath(IBodyMath parent, Evrerel.MathLib.Vector3D landingLonLatAlt, Evrerel.MathLib.Vector3D fromDir, double startJD, double finishJD)
		{
			var l = Evrerel.MathLib.MathEx.LonLatDegToDecart(landingLonLatAlt.x, landingLonLatAlt.y);
			var localRot = LaunchBodyMath.LocalRotation(parent, finishJD);
			lp = localRot * l;

			// eReal is the part of the up axis tangent to the surface at l. The landing axis is
			// flipped onto the side of its negation.
			var eReal = Evrerel.MathLib.Vector3D.up - l * l.y;
			var eLocal = localRot * -eReal.normalized;
			landingAxis = Evrerel.MathLib.Vector3D.Cross(fromDir, lp).normalized;
			if (Evrerel.MathLib.Vector3D.Dot(landingAxis, eLocal) < 0)
				landingAxis = -landingAxis;

			sp = Evrerel.MathLib.Vector3D.Cross(fromDir, landingAxis).normalized;

			dh = 0.0;
			dx = LaunchBodyMath.RAS;
			angle = LaunchBodyMath.GetAngle(sp, lp, landingAxis, dx, finishJD - startJD);

			// With no source body, the start is 3% above the landing altitude with no radial
			// speed.
			h0 = landingLonLatAlt.z * 1.03;
			h1 = landingLonLatAlt.z;
			landingPos = lp * h1;

			// Для компенсации неточностей
			corr = Evrerel.MathLib.QuaternionD.identity;

			FinishInit(startJD, finishJD);
		}

		void FinishInitFrom(IBodyMath parent, IBodyMath from, double startJD, double finishJD)
		{
			// Начальное положение
			var p0 = from.Cache.GetRealPositionFromCache(startJD) - parent.Cache.GetRealPositionFromCache(startJD);
			h0 = p0.magnitude;
			sp = p0 / h0;

			var delta = 0.0001;
			var p1 = from.Cache.GetRealPositionFromCache(startJD - delta) - parent.Cache.GetRealPositionFromCache(startJD - delta);
			// This local h1 shadows the field, so the landing height already set is kept. It holds
			// the height 0.0001 days before startJD.
			var h1 = p1.magnitude;
			p1 /= h1;
			landingAxis = Evrerel.MathLib.Vector3D.Cross(p1, sp).normalized;
			dh = (h1 - h0) / delta;
			dx = Evrerel.MathLib.Vector3D.Angle(p1, sp) / delta;

			// GetAngle reads lp, so constructors must set lp before calling this. corr then
			// carries sp, turned by angle, onto lp.
			angle = LaunchBodyMath.GetAngle(sp, lp, landingAxis, dx, finishJD - startJD);

			// Для компенсации неточностей
			corr = Evrerel.MathLib.QuaternionD.FromToRotation(Evrerel.MathLib.QuaternionD.AngleAxis(angle, landingAxis) * sp, lp);

			FinishInit(startJD, finishJD);
		}

		void FinishInit(double startJD, double finishJD)
		{
			this.startJD = startJD;
			this.finishJD = finishJD;

			orbitPeriod = 2.0 * Math.PI / dx;
			orbitSize = h0;
			curvature = 1000.0;

			// Попали
			maxValidDate = finishJD;
			minValidDate = startJD;
		}

		public override Evrerel.MathLib.Vector3D GetPosition(double jd)
		{
			// Если попали, стоим на месте
			if (jd >= finishJD)
				return landingPos;

			var t = jd - startJD;
			var T = finishJD - startJD;
			// Passing remaining time tr runs the launch profile backwards. At tr=0 the sine piece
			// of Height gives exactly h1, the landing height. At tr=T with h3 ≥ 0 the parabola
			// ends at exactly h0.
			var tr = T - t;
			var h = LaunchBodyMath.Height(h1, h0, dx, dh, T, tr);
			var tAngle = angle - LaunchBodyMath.Angle(angle, dx, T, tr);
			var p = Evrerel.MathLib.QuaternionD.AngleAxis(tAngle, landingAxis) * sp;

			// Blend weight is 0 at t=0, 0.5 at t=T/2 and 1 at t=T, so corr is fully applied at
			// touchdown.
			var l = (Math.Cos(Math.PI * (-1.0 + t / T)) * 0.5 + 0.5);
			return Evrerel.MathLib.QuaternionD.Slerp(Evrerel.MathLib.QuaternionD.identity, corr, l) * p * h;
		}
	}
}
