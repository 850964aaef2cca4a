/*
 * Approximates a vector function of a double, supplied through CalcVal, with cubic Hermite curves
 * through samples taken at whole multiples of a step. Samples are cached by index and refinement
 * level. GetValue halves the step until the curve's midpoint agrees with CalcVal within 1 percent,
 * then reuses that interval while later arguments stay in it. Setting Step clears the cache and
 * forces refinement on the next call. CalcVal must be assigned before GetValue runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.MathLib
{
    public class Spline
    {

        #region public delegates

        public delegate Vector3 CalcValDelegate(double arg);
        public delegate string GetNameDelegate();

        #endregion
        private static int _hashLimit = 5000;

        private Dictionary<KeyValuePair<long, int>, SplinePoint> _hashPositions = new Dictionary<KeyValuePair<long, int>, SplinePoint>();
        private long _lastSplineN = -1;
        private SplinePoint _lastSplineT0, _lastSplineT1;
        private bool _firstCall = true;
        public CalcValDelegate CalcVal;
        public GetNameDelegate GetName;
        private double _step;
        private double _lastStep;
        private int _stepLevel;

        #region public methods

        public double Step
        {
            get { return _step; }
            set { _step = value; _lastStep = _step; _stepLevel = 1; _hashPositions.Clear(); _firstCall = true; }
        }

        public Spline()
        {
        }

        #endregion

        #region private static methods

        private static Vector3 GetHermiteInternal(
           SplinePoint t0,
           SplinePoint t1,
           float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;

            // In this Hermite basis, a and b weight the end values, and c and d weight the end
            // tangents, which are measured per step. At t = 0.5, the weights are 0.5, 0.5, 0.125
            // and -0.125.
            float a = 3 * t2 - 2 * t3;
            float b = 1 - a;
            float c = t3 - 2 * t2 + t;
            float d = t3 - t2;

            return b * t0.val + a * t1.val + c * t0.dir + d * t1.dir;
        }

        private SplinePoint FindSplinePoint(long ijd)
        {
            // The level is part of the key because the same index stands for a different argument
            // at each step size.
            KeyValuePair<long, int> ijdStepLevel = new KeyValuePair<long, int>(ijd, _stepLevel);
            if (_hashPositions.ContainsKey(ijdStepLevel))
            {
                return _hashPositions[ijdStepLevel];
            }
            else
            {
                // The whole cache is dropped once it exceeds 5000 entries.
                if (_hashPositions.Count > _hashLimit)
                    _hashPositions.Clear();
                var res = new SplinePoint();
                res.val = CalcVal(ijd * _lastStep);
                _hashPositions.Add(ijdStepLevel, res);
                return res;
            }
        }

        #endregion
        public Vector3 GetValue(double jd)
        {
            if (_step == 0.0)
                return FindSplinePoint(0L).val;
            // With _lastStep 0.5 and jd 1.3, jd1 is 2.6, the index is 2 and t is about 0.6. This
            // uses the step the previous call settled on, so arguments that stay in that interval
            // skip refinement.
            double jd1 = jd / _lastStep;
            long ijd = (long)Math.Floor(jd1);
            float t = (float)(jd1 - ijd);

            if (_firstCall
                || _lastSplineN != ijd)
            {
                _firstCall = false;
                _lastStep = _step;
                _stepLevel = 1;
                // The loop ends by break once the error is under 1 percent, or once the level
                // passes 5 while the step is under 0.01.
                while ((_stepLevel <= 5) || (_lastStep >= 0.01f))
                {
                    jd1 = jd / _lastStep;
                    ijd = (long)Math.Floor(jd1);
                    t = (float)(jd1 - ijd);

                    _lastSplineN = ijd;
                    _lastSplineT0 = FindSplinePoint(ijd + 0L);
                    _lastSplineT1 = FindSplinePoint(ijd + 1L);
                    if (_lastSplineT0.dir == Vector3.zero)
                    {
                        // A zero tangent becomes half the difference of the neighbouring samples:
                        // T0 uses ijd - 1 and ijd + 1, and T1 uses ijd and ijd + 2.
                        var key = FindSplinePoint(ijd - 1L);
                        _lastSplineT0.dir = (_lastSplineT1.val - key.val) * 0.5f;
                    }
                    if (_lastSplineT1.dir == Vector3.zero)
                    {
                        var key = FindSplinePoint(ijd + 2L);
                        _lastSplineT1.dir = (key.val - _lastSplineT0.val) * 0.5f;
                    }

                    var v1 = Spline.GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5f);
                    var v2 = CalcVal((ijd + 0.5) * _lastStep); 
                    // Computes the relative error of the curve at the interval midpoint against a
                    // direct CalcVal call. The small constant avoids dividing by zero when the
                    // exact value has zero length.
                    var err = (v1 - v2).magnitude / (v2.magnitude + 0.000005f); 
                    if (err < 0.01f)
                        break;
                    _lastStep /= 2f;
                    _stepLevel++;
                }
            }
            return GetHermiteInternal(_lastSplineT0, _lastSplineT1, t);
        }
    }

    /// <summary>
    /// A value key that is equal when both the index and the level match. Its hash folds the two
    /// together with the 17/23 multiply-add pattern.
    /// </summary>
    public struct SplineKey : IEquatable<SplineKey>
    {
        public readonly long IJd;
        public readonly int StepLevel;

        public SplineKey(long iJd, int stepLevel)
        {
            IJd = iJd;
            StepLevel = stepLevel;
        }

        public override bool Equals(object obj)
        {
            return (obj is SplineKey) && Equals((SplineKey)obj);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + IJd.GetHashCode();
            hash = hash * 23 + StepLevel.GetHashCode();
            return hash;
        }

        public bool Equals(SplineKey other)
        {
            return (IJd == other.IJd) && (StepLevel == other.StepLevel);
        }
    }
}
