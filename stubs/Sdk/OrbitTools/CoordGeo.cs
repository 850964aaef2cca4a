// Stand-in for Zeptomoby OrbitTools (CoordGeo): geodetic coordinates on the WGS-72 ellipsoid. Part of a two-body replacement, not SGP4.
namespace Zeptomoby.OrbitTools
{
    public class CoordGeo
    {
        public CoordGeo(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        // Radians, north positive.
        public double Latitude { get; set; }

        // Radians in (-pi, pi], east positive.
        public double Longitude { get; set; }

        // Kilometres above the ellipsoid.
        public double Altitude { get; set; }
    }
}
