using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Xunit;

namespace Evrerel.Tests.Astronomy
{
    /// <summary>
    /// Where a body stands at a Julian date, through PrimaryPlanets and OrbitCache as the sky
    /// model builds them, against worked values of Meeus' Astronomical Algorithms (2nd ed.).
    /// Those values are for the ecliptic and equinox of date; the model works in the J2000 ones,
    /// so the reference longitude is moved back by the general precession in longitude.
    /// </summary>
    public class EphemerisTests
    {
        const double KmToUnits = 0.0001569612305760477;
        const double AuKm = 149597870.7;
        const double Arcminute = 1.0 / 60;

        static double ToJ2000(double longitudeOfDate, double jd)
        {
            double t = (jd - 2451545.0) / 36525.0;
            return longitudeOfDate - (5029.0966 * t + 1.11113 * t * t) / 3600.0;
        }

        // The scene frame is the J2000 ecliptic with its pole on +y and x mirrored.
        static void EclipticOf(Vector3D v, out double lon, out double lat)
        {
            lon = MathEx.Remainder(Math.Atan2(-v.z, -v.x) * MathEx.rad2deg, 360);
            lat = Math.Asin(v.y / v.magnitude) * MathEx.rad2deg;
        }

        static OrbitCache Cache(IBodyMath body)
        {
            return new OrbitCache("body", body, null, true, 1);
        }

        static void AssertAngle(double expected, double actual, double tolerance)
        {
            double diff = Math.Abs(MathEx.Remainder(actual - expected + 180, 360) - 180);
            Assert.True(diff < tolerance, string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void SunSeenFromEarthMatchesMeeus25b()
        {
            double jd = 2448908.5; // 1992 October 13.0 TD
            var earth = Cache(PrimaryPlanets.earth).GetRealPositionFromCache(jd);
            double lon, lat;
            EclipticOf(-earth, out lon, out lat);
            AssertAngle(ToJ2000(199.907372, jd), lon, Arcminute);
            Assert.Equal(0.000179, lat, 2);
            Assert.Equal(0.99760775, earth.magnitude / KmToUnits / AuKm, 5);
        }

        [Fact]
        public void VenusMatchesMeeus32a()
        {
            double jd = 2448976.5; // 1992 December 20.0 TD
            var venus = Cache(PrimaryPlanets.venus).GetRealPositionFromCache(jd);
            double lon, lat;
            EclipticOf(venus, out lon, out lat);
            AssertAngle(ToJ2000(26.11428, jd), lon, Arcminute);
            AssertAngle(-2.62070, lat, Arcminute);
            Assert.Equal(0.724603, venus.magnitude / KmToUnits / AuKm, 5);
        }

        [Fact]
        public void MoonMatchesMeeus47a()
        {
            double jd = 2448724.5; // 1992 April 12.0 TD
            var moon = PrimaryPlanets.moon.GetPosition(jd);
            double lon, lat;
            EclipticOf(moon, out lon, out lat);
            AssertAngle(ToJ2000(133.162655, jd), lon, 0.01);
            AssertAngle(-3.229126, lat, 0.01);
            Assert.InRange(moon.magnitude / KmToUnits, 368409.7 - 50, 368409.7 + 50);
        }

        [Fact]
        public void CachedPositionFollowsTheModelBetweenSamples()
        {
            var cache = Cache(PrimaryPlanets.mars);
            for (double jd = 2460000.13; jd < 2460700; jd += 37.7)
            {
                var cached = cache.GetPositionFromCache(jd);
                var exact = cache.GetOriginalPosition(jd);
                Assert.True((cached - exact).magnitude / exact.magnitude < 1e-5, "at " + jd);
            }
        }
    }
}
