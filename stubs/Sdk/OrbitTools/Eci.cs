// Stand-in for Zeptomoby OrbitTools (Eci): a position in Earth-centred inertial coordinates (equator and equinox of date) at a time. Part of a two-body replacement, not SGP4.
using System;

namespace Zeptomoby.OrbitTools
{
    public class Eci
    {
        internal const double EarthRadiusKm = 6378.135;
        const double Flattening = 1.0 / 298.26;

        readonly double m_X;
        readonly double m_Y;
        readonly double m_Z;
        readonly Julian m_Date;
        bool m_Km;

        // Position in kilometres; read in Earth radii until SetUnitsKm.
        internal Eci(double xKm, double yKm, double zKm, Julian date)
        {
            m_X = xKm;
            m_Y = yKm;
            m_Z = zKm;
            m_Date = date;
        }

        public Julian Date
        {
            get { return m_Date; }
        }

        // A copy, in kilometres after SetUnitsKm, else in Earth radii.
        public Vector Position
        {
            get
            {
                double f = m_Km ? 1.0 : 1.0 / EarthRadiusKm;
                return new Vector(m_X * f, m_Y * f, m_Z * f);
            }
        }

        public void SetUnitsKm()
        {
            m_Km = true;
        }

        // Geodetic latitude, longitude (Earth turned by Greenwich mean sidereal time) and altitude.
        public CoordGeo toGeo()
        {
            double theta = Math.Atan2(m_Y, m_X);
            double lon = theta - m_Date.ToGmst();
            lon = Math.IEEERemainder(lon, 2.0 * Math.PI);
            if (lon <= -Math.PI)
            {
                lon += 2.0 * Math.PI;
            }
            double r = Math.Sqrt(m_X * m_X + m_Y * m_Y);
            double e2 = Flattening * (2.0 - Flattening);
            double lat = Math.Atan2(m_Z, r);
            double c = 1.0;
            for (int i = 0; i < 20; i++)
            {
                double sin = Math.Sin(lat);
                c = 1.0 / Math.Sqrt(1.0 - e2 * sin * sin);
                double next = Math.Atan2(m_Z + EarthRadiusKm * c * e2 * sin, r);
                if (Math.Abs(next - lat) < 1e-12)
                {
                    lat = next;
                    break;
                }
                lat = next;
            }
            double sinLat = Math.Sin(lat);
            c = 1.0 / Math.Sqrt(1.0 - e2 * sinLat * sinLat);
            double alt;
            if (Math.Abs(Math.Cos(lat)) > 1e-9)
            {
                alt = r / Math.Cos(lat) - EarthRadiusKm * c;
            }
            else
            {
                alt = Math.Abs(m_Z) - EarthRadiusKm * Math.Sqrt(1.0 - e2);
            }
            return new CoordGeo(lat, lon, alt);
        }
    }
}
