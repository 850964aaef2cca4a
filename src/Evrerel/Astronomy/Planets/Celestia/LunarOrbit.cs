using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Geocentric Moon from a truncated ELP/MPP02 series (about 20 arcseconds over ±200 years).
    /// Positions are in km on the J2000 equator, with the pole on +y and (x, y, z) standing for
    /// equatorial (x, z, -y), to go with J2000EquatorFrame.
    /// </summary>
    public class LunarOrbit : CachingOrbit
    {
        const double ArcsecToRad = Math.PI / (180.0 * 3600.0);

        public LunarOrbit()
        {
        }

        public override Vector3D computePosition(double jd)
        {
            double t = (jd - 2451545.0) / 36525.0;

            double[] w = LunarOrbitSeries.meanLongitude;
            double lon = w[0] + t * (w[1] + t * (w[2] + t * (w[3] + t * w[4])));
            lon += SumSeries(LunarOrbitSeries.longitude, t) * ArcsecToRad;
            double lat = SumSeries(LunarOrbitSeries.latitude, t) * ArcsecToRad;
            double r = SumSeries(LunarOrbitSeries.distance, t);

            // On the mean ecliptic of date, longitude counted from the J2000 equinox.
            double cosLat = Math.Cos(lat);
            Vector3D p = new Vector3D(r * cosLat * Math.Cos(lon), r * Math.Sin(lat), -r * cosLat * Math.Sin(lon));

            // The ecliptic of date is the J2000 ecliptic turned by its inclination about its node.
            var pole = EclipticPole.EclipticPrecession_P03LP(t);
            double P = pole.PA * ArcsecToRad;
            double Q = pole.QA * ArcsecToRad;
            double inclination = Math.Asin(Math.Min(1.0, Math.Sqrt(P * P + Q * Q)));
            double node = Math.Atan2(P, Q);
            QuaternionD toJ2000Ecliptic = QuaternionD.AngleAxis(inclination, new Vector3D(Math.Cos(node), 0.0, -Math.Sin(node)));

            return AstroConstants.J2000EquatorFrameRotD * (toJ2000Ecliptic * p);
        }

        static double SumSeries(double[] terms, double t)
        {
            double sum = 0.0;
            for (int i = 0; i + 6 < terms.Length; i += 7)
            {
                double phase = terms[i + 2] + t * (terms[i + 3] + t * (terms[i + 4] + t * (terms[i + 5] + t * terms[i + 6])));
                double term = terms[i + 1] * Math.Sin(phase);
                for (int k = (int)terms[i]; k > 0; k--)
                    term *= t;
                sum += term;
            }
            return sum;
        }

        public override double getPeriod()
        {
            return 27.321661;
        }

        public override double getBoundingRadius()
        {
            return 410000.0;
        }
    }
}
