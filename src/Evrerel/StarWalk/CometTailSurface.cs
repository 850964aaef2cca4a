/*
 * Draws a comet's tail as a line mesh along the Sun–comet line. Each update measures the distance
 * to the Sun and turns the tail object on only inside MaxCometTailDistance. It derives coma and
 * tail sizes from a magnitude-based formula, then scales the length by field of view, distance
 * fade and opacity. Finally it lays tailSigmentLength evenly spaced points from the tail end to
 * the comet and hands them to the mesh.
 */
using System.Collections.Generic;
using Evrerel.Lib;
using UnityEngine;
using System;

namespace Evrerel.StarWalk
{
    public class CometTailSurface : SpriteSurface
    {
        private const float absMagnitude = 8.5f;
        private const float slope = 4.0f;
        public PlainLineMesh tail;
        private SortedDictionary<int, Vector3D> tailPath;
        /// <summary>
        /// Multiplier applied to the computed tail length after the coma correction.
        /// </summary>
        public float scaleDistanceKoef = 1e6f;
        /// <summary>
        /// Fraction of MaxCometTailDistance at which fading starts. Between that distance and the
        /// limit, the tail length goes from full to zero.
        /// </summary>
        public float fadeDistanceKoef = 0.8f;
        /// <summary>
        /// Number of path points. It must be at least 2, because the spacing divides by this count
        /// minus one.
        /// </summary>
        private int tailSigmentLength = 8;

        public CometTailSurface() : base()
        {
        }

        public override void Init(SolarObject solarObject)
        {
            base.Init(solarObject);
        }

        protected override void Update()
        {
            base.Update();
            Vector3D sunToObject = solarObject.position - SkyCore.navigator.Sun.position;
            double distance = sunToObject.magnitude;
            // The tail is drawn only inside MaxCometTailDistance of the Sun; the path dictionary
            // is created lazily on the first update.
            bool shouldRenderTail = distance < SolarObject.MaxCometTailDistance;
            if (shouldRenderTail != tail.gameObject.activeSelf)
            {
                tail.gameObject.SetActive(shouldRenderTail);
            }
            if (this.tailPath == null)
                this.tailPath = new SortedDictionary<int, Vector3D>();
            if (shouldRenderTail)
            {
                float baseDiameter;
                float baseTailLength;
                this.CalculateComaParameters(distance, out baseDiameter, out baseTailLength);
                float comaRadius = Mathf.Max(baseDiameter, baseTailLength * 0.025f);
                // Subtracts comaRadius² / (4 × length) from the raw length before scaling. For
                // example, a length of 1 and a radius of 0.5 leave 1 − 0.0625 = 0.9375.
                float computedTailLength = (baseTailLength - (comaRadius * comaRadius) / (4.0f * baseTailLength)) * this.scaleDistanceKoef;
                Vector3D origin = solarObject.position;
                Vector3D tailDirection = sunToObject.normalized;
                // Rotation that takes the forward axis onto the Sun-to-comet direction, so
                // rotation × forward points along that direction.
                QuaternionD rotation = QuaternionD.AngleAxis(Math.Acos(Vector3D.Dot(Vector3D.forward, tailDirection)), Vector3D.Cross(Vector3D.forward, tailDirection));
                // Maps 0.8 × the limit to 1 and the limit itself to 0.
                float fadeCoef = MathEx.RemapToRange((float)distance, fadeDistanceKoef * (float)SolarObject.MaxCometTailDistance, (float)SolarObject.MaxCometTailDistance, 1f, 0f);
                // Multiplies by the ratio of the sines of the current and the maximum field of
                // view, which equals 1 at the maximum.
                computedTailLength *= Mathf.Sin(SkyCore.skyViewer.UniversalFieldOfView * Mathf.Deg2Rad) / Mathf.Sin(SkyViewerScript.MaxFov * Mathf.Deg2Rad);
                computedTailLength *= fadeCoef * this.opacity;
                Vector3D normalizedDirection =  rotation * Vector3D.forward * computedTailLength;
                // Point i lies (n − 1 − i) / (n − 1) of the tail vector back from the origin. With
                // 8 points, i = 0 is the far end at full length and i = 7 is the comet itself.
                for (int i = 0; i != tailSigmentLength; i++)
                    tailPath[i] = origin - normalizedDirection * (tailSigmentLength - i - 1) / (tailSigmentLength - 1);
                tail.GenerateMesh(tailPath, 0, tailSigmentLength, origin);
            }
        }

        private void CalculateComaParameters(double distance, out float diameter, out float tailLength)
        {
            // Every formula below uses the distance after this fixed scaling.
            distance *= 23455;
            // The magnitude grows with log10 of the scaled distance: a scaled distance of 100
            // gives 8.5 + 4 × 2 = 16.5.
            float m = absMagnitude + slope * Mathf.Log10((float)distance);
            float rc = Mathf.Pow(10, (-0.0033f * m - 0.07f) * m + 3.25f);
            // mu1 and mu2 approach 1 for large scaled distances and fall toward 0 as the distance
            // nears 0, shrinking both the diameter and the tail.
            float mu1 = 1 - Mathf.Pow(10, -2 * (float)distance);
            float mu2 = 1 - Mathf.Pow(10, -1 * (float)distance);
            diameter = rc * mu1 * mu2 * 6.684587e-06f;
            float Rt = Mathf.Pow(10, (-0.0075f * m - 0.19f) * m + 2.1f);
            tailLength = (float)(Rt * (1.0f - Mathf.Pow(10, -4.0f * (float)distance)) * mu1 * 0.006684587064179629);
        }
    }
}
