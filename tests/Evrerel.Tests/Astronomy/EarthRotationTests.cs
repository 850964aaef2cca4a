using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Xunit;

namespace Evrerel.Tests.Astronomy
{
    public class EarthRotationTests
    {
        // Right ascension, in the J2000 equator, of the Greenwich meridian on the equator at a UT date
        // (rotation models are evaluated in TDB, as BaseSolarObject.GetLocalRotation hands them).
        static double MeridianRA(OrbitCache earth, double jd)
        {
            var w = earth.GetLocalRotation(AstroDate.JDtoTBD(jd)) * MathEx.LonLatDegToDecart(0, 0);
            double x = -w.x, y = -w.z, z = w.y;
            double eps = 23.4392911 * MathEx.deg2rad;
            double ye = y * Math.Cos(eps) - z * Math.Sin(eps);
            return MathEx.Remainder(Math.Atan2(ye, x) * MathEx.rad2deg, 360);
        }

        [Fact]
        public void GreenwichFacesTheMeanSiderealTimeOfMeeus12a()
        {
            var earth = new OrbitCache("earth", PrimaryPlanets.earth, null, true, 1);
            double jd = 2446895.5; // 1987 April 10, 0h UT: mean sidereal time 13h10m46.3668s
            double years = (jd - 2451545.0) / 365.25;
            // Back from the equinox of date to J2000: 3.075 s of right ascension a year.
            double expected = 197.693195 - 3.075 * 15 / 3600 * years;
            Assert.InRange(MeridianRA(earth, jd) - expected, -0.1, 0.1);
            // One mean solar day turns the Earth 360.98565°.
            double turn = MathEx.Remainder(MeridianRA(earth, jd + 1) - MeridianRA(earth, jd), 360);
            Assert.Equal(0.98565, turn, 3);
        }
    }
}
