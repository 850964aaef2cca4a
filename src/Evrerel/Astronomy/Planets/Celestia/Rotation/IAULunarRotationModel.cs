/*
 * Computes the Moon's orientation at a Julian date in two parts. ComputeEquatorOrientation sums
 * periodic series for the pole's right ascension and declination and turns them into a rotation
 * through IAUPrecessingRotationModel.EquatorialPoleOrientation. ComputeSpin sums a series for the
 * prime-meridian angle W and returns only the rotation about the spin axis. Both evaluate the same
 * thirteen arguments from Arguments, each reduced to one turn and converted to radians before any
 * sine or cosine is taken.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
    /// <summary>
    /// The Moon's pole and prime meridian from the IAU WGCCRE model (Archinal et al. 2011), with
    /// its periodic terms. Meant for a body frame of J2000EquatorFrame, like
    /// IAUPrecessingRotationModel.
    /// </summary>
    public class IAULunarRotationModel : RotationModel
    {
        public IAULunarRotationModel()
        {
        }

        public double Period
        {
            // Fixed sidereal period in days; it does not depend on the date.
            get { return 27.321661; }
        }

        /// <summary>
        /// The arguments E1 to E13 in radians, d in days from J2000.
        /// </summary>
        static double[] Arguments(double d)
        {
            double[] e =
            {
                125.045 - 0.0529921 * d,
                250.089 - 0.1059842 * d,
                260.008 + 13.0120009 * d,
                176.625 + 13.3407154 * d,
                357.529 + 0.9856003 * d,
                311.589 + 26.4057084 * d,
                134.963 + 13.0649930 * d,
                276.617 + 0.3287146 * d,
                34.226 + 1.7484877 * d,
                15.134 - 0.1589763 * d,
                119.743 + 0.0036096 * d,
                239.961 + 0.1643573 * d,
                25.053 + 12.9590088 * d,
            };
            // Each degree value is reduced with MathEx.Remainder against 360 before conversion,
            // which keeps the angles small even for dates centuries from J2000.
            for (int i = 0; i < e.Length; i++)
                e[i] = MathEx.Remainder(e[i], 360.0) * MathEx.deg2rad;
            return e;
        }

        public QuaternionD ComputeSpin(double t)
        {
            // t is a Julian date and 2451545.0 is J2000.0, so d counts days from that epoch; for
            // example t = 2451546.0 gives d = 1.
            double d = t - 2451545.0;
            double[] e = Arguments(d);
            // W is in degrees; the fast linear term is reduced to one turn separately so that the
            // large product does not dominate the sum.
            double w = 38.3213 + MathEx.Remainder(13.17635815 * d, 360.0) - 1.4e-12 * d * d
                       + 3.5610 * Math.Sin(e[0]) + 0.1208 * Math.Sin(e[1]) - 0.0642 * Math.Sin(e[2])
                       + 0.0158 * Math.Sin(e[3]) + 0.0252 * Math.Sin(e[4]) - 0.0066 * Math.Sin(e[5])
                       - 0.0047 * Math.Sin(e[6]) - 0.0046 * Math.Sin(e[7]) + 0.0028 * Math.Sin(e[8])
                       + 0.0052 * Math.Sin(e[9]) + 0.0040 * Math.Sin(e[10]) + 0.0019 * Math.Sin(e[11])
                       - 0.0044 * Math.Sin(e[12]);
            // The result carries only the spin about the Y axis, by minus W converted to radians,
            // and no tilt of the pole.
            return QuaternionD.YRotation(-w * MathEx.deg2rad);
        }

        public QuaternionD ComputeEquatorOrientation(double t)
        {
            double d = t - 2451545.0;
            // T is in Julian centuries of 36525 days and drives the slow secular drift of the
            // pole, while the periodic terms use d.
            double T = d / 36525.0;
            double[] e = Arguments(d);
            double ra = 269.9949 + 0.0031 * T - 3.8787 * Math.Sin(e[0]) - 0.1204 * Math.Sin(e[1])
                        + 0.0700 * Math.Sin(e[2]) - 0.0172 * Math.Sin(e[3]) + 0.0072 * Math.Sin(e[5])
                        - 0.0052 * Math.Sin(e[9]) + 0.0043 * Math.Sin(e[12]);
            double dec = 66.5392 + 0.0130 * T + 1.5419 * Math.Cos(e[0]) + 0.0239 * Math.Cos(e[1])
                         - 0.0278 * Math.Cos(e[2]) + 0.0068 * Math.Cos(e[3]) - 0.0029 * Math.Cos(e[5])
                         + 0.0009 * Math.Cos(e[6]) + 0.0008 * Math.Cos(e[9]) - 0.0009 * Math.Cos(e[12]);
            // ra and dec are passed in degrees.
            return IAUPrecessingRotationModel.EquatorialPoleOrientation(ra, dec);
        }
    }
}
