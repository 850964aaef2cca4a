using System;

namespace Evrerel.LocationService
{
    /// <summary>
    /// A place on the Earth: degrees of latitude and longitude, altitude in metres, and where the
    /// place came from.
    /// </summary>
    public class Location
    {
        public enum Type
        {
            UNINITIALIZED,
            Default,
            GPS,
            User,
        }

        public int id = -1;
        public Type type = Type.UNINITIALIZED;
        public string Name;
        public string Country;
        // The names a search matches, at the start of any word.
        public string Search;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }

        public Location()
        {
        }

        public Location(double latitude, double longitude, double altitude, Type type)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            this.type = type;
        }

        /// <summary>
        /// Great-circle distance in metres.
        /// </summary>
        public static double Distance(Location a, Location b)
        {
            const double EarthRadius = 6371000.0;
            double toRad = Math.PI / 180.0;
            double dLat = (b.Latitude - a.Latitude) * toRad;
            double dLon = (b.Longitude - a.Longitude) * toRad;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(a.Latitude * toRad) * Math.Cos(b.Latitude * toRad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
        }

        public double Distance(Location other)
        {
            return Distance(this, other);
        }

        /// <summary>
        /// Degrees with two decimals, or degrees, minutes and seconds, and the hemisphere.
        /// </summary>
        public string ToStringLatitude(bool dms)
        {
            return FormatAngle(Latitude, dms, "N", "S");
        }

        public string ToStringLongitude(bool dms)
        {
            return FormatAngle(Longitude, dms, "E", "W");
        }

        static string FormatAngle(double value, bool dms, string positive, string negative)
        {
            string hemisphere = value >= 0 ? positive : negative;
            if (!dms)
                return string.Format("{0:0.00}°{1}", Math.Abs(value), hemisphere);
            long seconds = (long)Math.Round(Math.Abs(value) * 3600);
            return string.Format("{0}°{1:00}'{2:00}\"{3}", seconds / 3600, seconds / 60 % 60, seconds % 60, hemisphere);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The name and country; with coordinates, or the coordinates alone for a place without a name.
        /// </summary>
        public string ToString(bool withCoordinates)
        {
            string coords = ToStringLatitude(false) + " " + ToStringLongitude(false);
            if (string.IsNullOrEmpty(Name))
                return coords;
            string name = string.IsNullOrEmpty(Country) ? Name : Name + ", " + Country;
            return withCoordinates ? name + " " + coords : name;
        }
    }
}
