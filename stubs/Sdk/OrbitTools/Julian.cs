// Stand-in for Zeptomoby OrbitTools (Julian): a Julian date. Part of a two-body replacement, not SGP4.
using System;

namespace Zeptomoby.OrbitTools
{
    public class Julian
    {
        const double J2000 = 2451545.0;

        readonly double m_Date;

        public Julian(double julianDate)
        {
            m_Date = julianDate;
        }

        // A UTC time.
        public Julian(DateTime utc)
        {
            m_Date = J2000 + (utc.ToUniversalTime() - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays;
        }

        // The day of year form of element sets: day 1.0 is 1 January, 0h UTC.
        internal static Julian FromYearDay(int year, double dayOfYear)
        {
            double jan1 = 2451544.5 + (new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc) - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
            return new Julian(jan1 + dayOfYear - 1.0);
        }

        // The Julian date (days).
        public double Date
        {
            get { return m_Date; }
        }

        // Greenwich mean sidereal time, radians in [0, 2 pi) (IAU 1982).
        internal double ToGmst()
        {
            double t = (m_Date - J2000) / 36525.0;
            double seconds = 67310.54841 + (876600.0 * 3600.0 + 8640184.812866) * t + 0.093104 * t * t - 6.2e-6 * t * t * t;
            seconds %= 86400.0;
            if (seconds < 0)
            {
                seconds += 86400.0;
            }
            return seconds / 86400.0 * 2.0 * Math.PI;
        }
    }
}
