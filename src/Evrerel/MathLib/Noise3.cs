/*
 * Produces 3D gradient noise. The constructor fills a table of 256 normalized random gradients and
 * the indices 0..255, then appends copies of their first 258 entries so that sums of two lattice
 * indices stay in range. Value asks Setup for each coordinate's lattice cell and fractional
 * offset, then hashes the eight corners through p. It dots each corner's gradient with the offset
 * from that corner and blends the results with sCurve weights along x, then y, then z.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
    public sealed class Noise3
    {
        private bool noiseInitialized;
        private List<Vector3> g;
        const int B = 256;
        const int BM = 255;
        private const int N = 4096;
        private List<int> p;

        public Noise3()
        {
            // noiseInitialized starts false on every new instance, so each constructor call builds
            // its own tables.
            if (!noiseInitialized)
            {
                InitNoise();
            }
        }

        #region private methods

        private void InitNoise()
        {
            g = new List<Vector3>(B + B + 2);
            p = new List<int>(B + B + 2);

            for (int i = 0; i < B; i++)
            {
                g.Add(new Vector3(
                    MathEx.SRandomValue,
                    MathEx.SRandomValue,
                    MathEx.SRandomValue).normalized);
                p.Add(i);
            }

            p.Shuffle<int>();

            // After this loop, both lists hold 514 entries. The largest index read is 255 + 255 =
            // 510.
            for (int i = 0; i < B + 2; i++)
            {
                p.Add(p[i]);
                g.Add(g[i]);
            }
            noiseInitialized = true;
        }

        #endregion

        public float Value(Vector3 vec)
        {
            Vector3 b0,
                    b1,
                    r0,
                    r1;
            Setup(vec, out b0, out b1, out r0, out r1);

            int i = p[(int)b0.x];
            int j = p[(int)b1.x];

            int b00 = p[i + (int)b0.y];
            int b10 = p[j + (int)b0.y];
            int b01 = p[i + (int)b1.y];
            int b11 = p[j + (int)b1.y];

            float sx = sCurve(r0.x);
            float sy = sCurve(r0.y);
            float sz = sCurve(r0.z);

            float q = Vector3.Dot(g[b00 + (int)b0.z], r0);
            float rr = Vector3.Dot(g[b10 + (int)b0.z], new Vector3(r1.x, r0.y, r0.z));
            float a = Mathf.Lerp(q, rr, sx);

            q = Vector3.Dot(g[b01 + (int)b0.z], new Vector3(r0.x, r1.y, r0.z));
            rr = Vector3.Dot(g[b11 + (int)b0.z], new Vector3(r1.x, r1.y, r0.z));
            float b = Mathf.Lerp(q, rr, sx);

            float c = Mathf.Lerp(a, b, sy);

            q = Vector3.Dot(g[b00 + (int)b1.z], new Vector3(r0.x, r0.y, r1.z));
            rr = Vector3.Dot(g[b10 + (int)b1.z], new Vector3(r1.x, r0.y, r1.z));
            a = Mathf.Lerp(q, rr, sx);

            q = Vector3.Dot(g[b01 + (int)b1.z], new Vector3(r0.x, r1.y, r1.z));
            rr = Vector3.Dot(g[b11 + (int)b1.z], new Vector3(r1.x, r1.y, r1.z));
            b = Mathf.Lerp(q, rr, sx);

            float dd = Mathf.Lerp(a, b, sy);

            return Mathf.Lerp(c, dd, sz);
        }

        /// <summary>
        /// Smoothstep 3t² - 2t³ has zero slope at 0 and 1; for example, sCurve(0.25) = 0.15625.
        /// </summary>
        private float sCurve(float t) { return t * t * (3.0f - 2.0f * t); }

        private void Setup(Vector3 v, out Vector3 b0, out Vector3 b1, out Vector3 r0, out Vector3 r1)
        {
            b0 = Vector3.zero;
            b1 = Vector3.zero;
            r0 = Vector3.zero;
            r1 = Vector3.zero;
            for (int i = 0; i != 3; ++i)
            {
                // Adding 4096 keeps t positive for inputs above -4096, so the int cast acts as
                // floor. For v = -0.25: t = 4095.75, b0 = 255, b1 wraps to 0, r0 = 0.75 and r1 =
                // -0.25.
                float t = v[i] + N;
                int bv = (int)t & BM;
                b0[i] = bv;
                b1[i] = (bv + 1) & BM;
                r0[i] = t - (int)t;
                r1[i] = r0[i] - 1;
            }
        }

    }
}
