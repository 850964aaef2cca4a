/*
 * Gives Earth's spin as a rotation about Y from a fixed rate and phase. It gives the equator's
 * orientation from precession and obliquity angles evaluated over a clamped time span.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    public class EarthRotationModel : RotationModel
    {
        public const double P03LP_VALID_CENTURIES = 5000.0;

        public EarthRotationModel()
        {

        }

        public QuaternionD ComputeSpin(double tjd)
        {
            double t = tjd - 2451545.0;
            // t is in days; 24 / 23.9344694 turns it into turns, and subtracting the constant
            // offsets the phase before the angle is reduced to one circle.
            double angle = (Math.PI * 2.0) * ((t * 24.0 / 23.9344694) - 0.7218138888888889);
            angle = MathEx.CircleRemainder(angle);
            return QuaternionD.YRotation(-angle);
        }

        public QuaternionD ComputeEquatorOrientation(double tjd)
        {
            // Time is measured in units of 36525 days and clamped to ±5000 of them, so dates
            // outside that span get the orientation of the nearest limit.
            double t = (tjd - 2451545.0) / 36525.0;

            if (t < -P03LP_VALID_CENTURIES)
                t = -P03LP_VALID_CENTURIES;
            else if (t > P03LP_VALID_CENTURIES)
                t = P03LP_VALID_CENTURIES;

            var prec = PrecessionAngles.PrecObliquity_P03LP(t);
            var pp = EclipticPole.EclipticPrecession_P03LP(t);

            double eps = 0.017453292519943295 * (prec.epsA / 3600.0);
            double pA = 0.017453292519943295 * (prec.pA / 3600.0);
            // The pole terms are in arcseconds, and 2π / 1296000 converts them to radians.
            double P = (pp.PA * 2 * Math.PI) / 1296000.0;
            double Q = (pp.QA * 2 * Math.PI) / 1296000.0;
            double lat = Math.Asin(Math.Sqrt(P * P + Q * Q));
            double lon = Math.Atan2(P, Q);

            var q1 = QuaternionD.ZRotation(lon);
            var q2 = QuaternionD.XRotation(lat);

            var precRot = QuaternionD.Conjugate(q1) * q2 * q1;

            var result = QuaternionD.XRotation(eps) * QuaternionD.ZRotation(-pA) * QuaternionD.Conjugate(precRot);

            // Conjugating by a quarter turn about X re-expresses the rotation in axes turned 90°
            // about X.
            return QuaternionD.XRotation(Math.PI / 2) * result * QuaternionD.XRotation(-Math.PI / 2);
        }

        public virtual double Period
        {
            get { return 0.9972695583333334; }
        }

        public bool IsPeriodic
        {
            get { return true; }
        }
    }
}
