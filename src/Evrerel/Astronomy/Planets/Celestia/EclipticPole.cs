using System;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// PA = sin π·sin Π and QA = sin π·cos Π of the ecliptic of date against the J2000 ecliptic
    /// (π its inclination, Π its node longitude), in arcseconds.
    /// </summary>
    public struct EclipticPrecessionAngles
    {
        public double PA;
        public double QA;

        public EclipticPrecessionAngles(double PA, double QA)
        {
            this.PA = PA;
            this.QA = QA;
        }
    }

    public static class EclipticPole
    {
        /// <summary>
        /// Period in centuries, then the cosine coefficients of PA and QA and the sine
        /// coefficients of PA and QA (arcseconds).
        /// </summary>
        static readonly double[,] periodicTerms =
        {
            { 708.15, -5486.751211, -684.661560, 667.666730, -5523.863691 },
            { 2309.00, -17.127623, 2446.283880, -2354.886252, -549.747450 },
            { 1620.00, -617.517403, 399.671049, -428.152441, -310.998056 },
            { 492.20, 413.442940, -356.652376, 376.202861, 421.535876 },
            { 1183.00, 78.614193, -186.387003, 184.778874, -36.776172 },
            { 622.00, -180.732815, -316.800070, 335.321713, -145.278396 },
            { 882.00, -87.676083, 198.296701, -185.138669, -34.744450 },
            { 547.00, 46.140315, 101.135679, -120.972830, 22.885731 },
        };

        /// <summary>
        /// Long-term precession of the ecliptic for t in Julian centuries from J2000 (Vondrák,
        /// Capitaine and Wallace 2011), agreeing with IAU 2006 (P03) near J2000.
        /// </summary>
        public static EclipticPrecessionAngles EclipticPrecession_P03LP(double t)
        {
            double PA = ((0.000000101 * t - 0.00028913) * t - 0.1189000) * t + 5851.607687;
            double QA = ((-0.000000437 * t - 0.00000020) * t + 1.1689818) * t - 1600.886300;

            for (int i = 0; i < periodicTerms.GetLength(0); i++)
            {
                double a = 2.0 * Math.PI * t / periodicTerms[i, 0];
                double c = Math.Cos(a);
                double s = Math.Sin(a);
                PA += c * periodicTerms[i, 1] + s * periodicTerms[i, 3];
                QA += c * periodicTerms[i, 2] + s * periodicTerms[i, 4];
            }

            return new EclipticPrecessionAngles(PA, QA);
        }
    }
}
