// Stand-in for Zeptomoby OrbitTools (Orbit): a two-body replacement, not SGP4. The orbit keeps the element set's mean elements fixed (no drag, no J2 drift) and moves the mean anomaly at the mean motion.
using System;

namespace Zeptomoby.OrbitTools
{
    /// <summary>
    /// Solves Kepler's equation with Newton steps from elements held fixed at the epoch, so
    /// positions move away from SGP4's as the time from epoch grows. getPosition also makes no
    /// decay check, where the library's SGP4 throws for a decayed satellite.
    /// </summary>
    public class Orbit
    {
        // Earth's gravitational parameter (WGS-72), km^3/s^2.
        const double Mu = 398600.8;

        readonly Tle m_Tle;
        readonly double m_MeanMotion;
        readonly double m_SemiMajor;
        readonly double m_Inclination;
        readonly double m_Raan;
        readonly double m_ArgPerigee;
        readonly double m_MeanAnomaly;

        public Orbit(Tle tle)
        {
            if (tle == null)
            {
                throw new ArgumentNullException("tle");
            }
            m_Tle = tle;
            m_MeanMotion = tle.MeanMotionRevPerDay * 2.0 * Math.PI / 1440.0;
            double nPerSecond = m_MeanMotion / 60.0;
            m_SemiMajor = Math.Pow(Mu / (nPerSecond * nPerSecond), 1.0 / 3.0);
            m_Inclination = tle.InclinationDeg * Math.PI / 180.0;
            m_Raan = tle.RaanDeg * Math.PI / 180.0;
            m_ArgPerigee = tle.ArgPerigeeDeg * Math.PI / 180.0;
            m_MeanAnomaly = tle.MeanAnomalyDeg * Math.PI / 180.0;
        }

        public Julian Epoch
        {
            get { return m_Tle.Epoch; }
        }

        public TimeSpan Period
        {
            get { return TimeSpan.FromMinutes(2.0 * Math.PI / m_MeanMotion); }
        }

        // Kilometres.
        public double SemiMajor
        {
            get { return m_SemiMajor; }
        }

        public double Eccentricity
        {
            get { return m_Tle.Eccentricity; }
        }

        public string SatNoradId
        {
            get { return m_Tle.NoradNumber; }
        }

        // The position minutesPastEpoch minutes after the epoch.
        public Eci getPosition(double minutesPastEpoch)
        {
            double e = m_Tle.Eccentricity;
            double m = m_MeanAnomaly + m_MeanMotion * minutesPastEpoch;
            m = Math.IEEERemainder(m, 2.0 * Math.PI);
            double ea = e < 0.8 ? m : Math.PI;
            for (int i = 0; i < 50; i++)
            {
                double step = (ea - e * Math.Sin(ea) - m) / (1.0 - e * Math.Cos(ea));
                ea -= step;
                if (Math.Abs(step) < 1e-13)
                {
                    break;
                }
            }
            double xp = m_SemiMajor * (Math.Cos(ea) - e);
            double yp = m_SemiMajor * Math.Sqrt(1.0 - e * e) * Math.Sin(ea);

            double cosO = Math.Cos(m_Raan);
            double sinO = Math.Sin(m_Raan);
            double cosw = Math.Cos(m_ArgPerigee);
            double sinw = Math.Sin(m_ArgPerigee);
            double cosi = Math.Cos(m_Inclination);
            double sini = Math.Sin(m_Inclination);

            double x = (cosO * cosw - sinO * sinw * cosi) * xp + (-cosO * sinw - sinO * cosw * cosi) * yp;
            double y = (sinO * cosw + cosO * sinw * cosi) * xp + (-sinO * sinw + cosO * cosw * cosi) * yp;
            double z = (sinw * sini) * xp + (cosw * sini) * yp;

            return new Eci(x, y, z, new Julian(Epoch.Date + minutesPastEpoch / 1440.0));
        }
    }
}
