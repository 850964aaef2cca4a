using System;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Tests.Start;
using Xunit;

namespace Evrerel.Tests.Satellites
{
    public class SatellitesTests : StartFixture
    {
        // Published element set, epoch 2019-12-09 16:38:29 UTC.
        const string IssLine1 = "1 25544U 98067A   19343.69339541  .00001764  00000-0  38792-4 0  9991";
        const string IssLine2 = "2 25544  51.6439 211.2001 0007417  17.6667  85.6398 15.50103472202482";

        static void SubSatellitePoint(Satellite satellite, double jd, out double lon, out double lat)
        {
            var navigator = new Navigator();
            MathEx.DecartToLonLatDeg(QuaternionD.Inverse(navigator.PlanetLocalRotation(jd)) * satellite.GetPosition(jd, navigator.Center(jd)), out lon, out lat);
        }

        [Fact]
        public void IssStandsOverItsPublishedPoint()
        {
            Objects.Reset();
            Assert.NotNull(Objects.Instance);
            var iss = new Satellite(Satellite.GetNoradID(IssLine2), "ISS (ZARYA)", IssLine1, IssLine2);
            double lon, lat;
            // 2019-12-09 20:42:00 UTC: SGP4 gives (-6088.92, -936.13, -2866.44) km, 25.0° S 159.9° E.
            SubSatellitePoint(iss, 2458827.3625, out lon, out lat);
            Console.WriteLine(lon + " " + lat);
            Assert.InRange(lat, -25.0 - 1.5, -25.0 + 1.5);
            Assert.InRange(lon, 159.9 - 1.5, 159.9 + 1.5);
        }
    }
}
