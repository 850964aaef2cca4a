using System;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// General precession in longitude and obliquity of the ecliptic, both in arcseconds.
    /// </summary>
    public struct PrecessionObliquityAngles
    {
        public double pA;
        public double epsA;

        public PrecessionObliquityAngles(double pA, double epsA)
        {
            this.pA = pA;
            this.epsA = epsA;
        }
    }

    public static class PrecessionAngles
    {
        /// <summary>
        /// Period in centuries, then the cosine and sine coefficients of pA and epsA (arcseconds).
        /// </summary>
        static readonly double[,] periodicTerms =
        {
            { 409.90, -6908.287473, -2845.175469, 753.872780, -1704.720302 },
            { 396.15, -3198.706291, 449.844989, -247.805823, -862.308358 },
            { 537.22, 1453.674527, -1255.915323, 379.471484, 447.832178 },
            { 402.90, -857.748557, 886.736783, -53.880558, -889.571909 },
            { 417.15, 1173.231614, 418.887514, -90.109153, 190.402846 },
            { 288.92, -156.981465, 997.912441, -353.600190, -56.564991 },
            { 4043.00, 371.836550, -240.979710, -63.115353, -296.222622 },
            { 306.00, -216.619040, 76.541307, -28.248187, -75.859952 },
            { 277.00, 193.691479, -36.788069, 17.703387, 67.473503 },
            { 203.00, 11.891524, -170.964086, 38.911307, 3.014055 },
        };

        /// <summary>
        /// Long-term general precession pA and mean obliquity epsA, in arcseconds, for t in Julian
        /// centuries from J2000 (Vondrák, Capitaine and Wallace 2011). The series match the IAU 2006
        /// (P03) model near J2000 and stay valid over ±200 000 years.
        /// </summary>
        public static PrecessionObliquityAngles PrecObliquity_P03LP(double t)
        {
            double pA = ((0.000000271 * t - 0.00710733) * t + 5043.0520035) * t + 8134.017132;
            double epsA = ((-0.000000110 * t - 0.00004039) * t + 0.3624445) * t + 84028.206305;

            for (int i = 0; i < periodicTerms.GetLength(0); i++)
            {
                double a = 2.0 * Math.PI * t / periodicTerms[i, 0];
                double c = Math.Cos(a);
                double s = Math.Sin(a);
                pA += c * periodicTerms[i, 1] + s * periodicTerms[i, 2];
                epsA += c * periodicTerms[i, 3] + s * periodicTerms[i, 4];
            }

            return new PrecessionObliquityAngles(pA, epsA);
        }
    }
}
