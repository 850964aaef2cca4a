/*
 * Draws normal samples with Box-Muller. Each pair of uniform draws yields two samples: the cosine
 * one is returned at once, and the sine one is cached and scaled by the variance passed on the
 * next call. Each sample's standard deviation is the square root of variance.
 */
using System;

namespace Evrerel.MathLib
{
    public sealed class NormalRandom
    {
        /// <summary>
        /// 偏差値ノイズのためのフラグ
        /// </summary>
        private bool hasSpare;
        /// <summary>
        /// 擬似乱数
        /// </summary>
        private double rand1,
         rand2;
        private Random random;

        public NormalRandom()
        {
            random = new Random();
        }
        public NormalRandom(int seed)
        {
            random = new Random(seed);
        }
        public double Next(double variance)
        {
            if (hasSpare)
            {
                hasSpare = false;
                return Math.Sqrt(variance * rand1) * Math.Sin(rand2);
            }

            hasSpare = true;

            rand1 = random.NextDouble();
            // Clamping avoids Log(0), which would make the radius infinite.
            if (rand1 < 1e-100) rand1 = 1e-100;
            rand1 = -2 * Math.Log(rand1);
            rand2 = random.NextDouble() * Math.PI * 2;

            return Math.Sqrt(variance * rand1) * Math.Cos(rand2);
        }
    }
}
