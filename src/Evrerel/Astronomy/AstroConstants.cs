using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    public static class AstroConstants
    {
        /// <summary>
        /// Kilometres in one astronomical unit.
        /// </summary>
        public const double AU_KM = 149597870.7;

        public const double J2000 = 2451545.0;

        /// <summary>
        /// Obliquity of the ecliptic at J2000 in radians (23.43928111°), the same tilt as
        /// J2000EquatorFrame.
        /// </summary>
        public const double J2000Obliquity = 0.4090928022894658;

        /// <summary>
        /// Turns ecliptic coordinates into J2000 equatorial ones (a tilt about x by the obliquity).
        /// </summary>
        public static readonly QuaternionD J2000EquatorFrameRotD = QuaternionD.XRotation(J2000Obliquity);

        /// <summary>
        /// Julian date of 1 January, 0h, of the given year. Years are astronomical (0 is 1 BC);
        /// before 15 October 1582 the Julian calendar is used, as in AstroDate.
        /// </summary>
        public static double YearToJD(int year)
        {
            return (double)new AstroDate(year, 1, 1);
        }

        /// <summary>
        /// The UTC Julian date as a local DateTime. Dates outside DateTime's range are clamped.
        /// </summary>
        public static DateTime LocalDate(double jd)
        {
            double days = jd - J2000;
            if (days < -730000.0)
                days = -730000.0;
            else if (days > 2920000.0)
                days = 2920000.0;
            DateTime utc = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc).AddDays(days);
            return utc.ToLocalTime();
        }

        /// <summary>
        /// Pericentre distance in km of an orbit whose semi-major axis is given in AU.
        /// </summary>
        public static double Pericenter(double semiMajorAxis, double eccentricity)
        {
            return semiMajorAxis * (1.0 - eccentricity) * AU_KM;
        }
    }
}
