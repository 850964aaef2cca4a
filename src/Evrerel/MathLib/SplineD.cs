/*
 * Approximates a costly function CalcVal of a double argument by cubic Hermite segments between
 * grid points spaced Step apart. Grid points are cached by index and step level, each with a
 * central-difference tangent. GetValue keeps the current segment while the argument stays in the
 * same cell; otherwise it picks a new one and, unless Regular is set, halves the step until the
 * midpoint test passes. Setting Step, the epsilon or the cache limit forces that choice again on
 * the next call.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.MathLib
{
    /// <summary>
    /// The double form of Spline: caches CalcVal samples on a grid and interpolates them with Hermite
    /// curves. A regular spline keeps its step; otherwise the step is halved until the midpoint is within
    /// the relative epsilon.
    /// </summary>
    public class SplineD
    {
        public delegate Vector3D CalcValDelegate(double arg);

        private int _hashLimit = 5000;
        private double _epsilon = 0.01;

        private Dictionary<SplineKey, SplinePointD> _hashPositions = new Dictionary<SplineKey, SplinePointD>();
        private long _lastSplineN = -1;
        private SplinePointD _lastSplineT0, _lastSplineT1;
        private bool _firstCall = true;
        public CalcValDelegate CalcVal;
        public bool Regular;
        private double _step;
        private double _lastStep;
        private int _stepLevel;

        public double Step
        {
            get { return _step; }
            // The cache is cleared because its keys hold only an index and a level, which under a
            // different step stand for other arguments.
            set { _step = value; _lastStep = _step; _stepLevel = 1; _hashPositions.Clear(); _firstCall = true; }
        }

        public void SetEpsilon(double epsilon)
        {
            _epsilon = epsilon;
            _firstCall = true;
        }

        public void SetHashLimit(int limit)
        {
            _hashLimit = limit;
            _hashPositions.Clear();
            _firstCall = true;
        }

        /// <summary>
        /// At t = 0 the curve gives t0.val and at t = 1 t1.val; the tangents are in units of one
        /// grid step to match t.
        /// </summary>
        private static Vector3D GetHermiteInternal(SplinePointD t0, SplinePointD t1, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;

            double a = 3 * t2 - 2 * t3;
            double b = 1 - a;
            double c = t3 - 2 * t2 + t;
            double d = t3 - t2;

            return b * t0.val + a * t1.val + c * t0.dir + d * t1.dir;
        }

        private SplinePointD FindSplinePoint(long ijd)
        {
            // The key includes the step level because the same index at a finer level lies at a
            // different argument.
            var key = new SplineKey(ijd, _stepLevel);
            SplinePointD res;
            if (_hashPositions.TryGetValue(key, out res))
                return res;
            // Once the cache passes the limit it is emptied completely rather than trimmed.
            if (_hashPositions.Count > _hashLimit)
                _hashPositions.Clear();
            res = new SplinePointD();
            res.val = CalcVal(ijd * _lastStep);
            // Half the difference across two steps is the slope per one step, as the Hermite curve
            // expects; each new point costs three CalcVal calls.
            res.dir = (CalcVal((ijd + 1) * _lastStep) - CalcVal((ijd - 1) * _lastStep)) * 0.5;
            _hashPositions[key] = res;
            return res;
        }

        public Vector3D GetValue(double jd)
        {
            // A zero, infinite or NaN step skips interpolation and calls CalcVal directly.
            if (_step == 0.0 || double.IsInfinity(_step) || double.IsNaN(_step))
                return CalcVal(jd);
            // The cell is found with the step last chosen, so staying inside that cell reuses both
            // endpoints without any CalcVal call.
            double jd1 = jd / _lastStep;
            long ijd = (long)Math.Floor(jd1);

            if (_firstCall || _lastSplineN != ijd)
            {
                _firstCall = false;
                _lastStep = _step;
                _stepLevel = 1;
                // Halving stops in a regular spline, once the step drops below 1e-4, or when the
                // relative error falls under the epsilon.
                while (true)
                {
                    jd1 = jd / _lastStep;
                    ijd = (long)Math.Floor(jd1);
                    _lastSplineN = ijd;
                    _lastSplineT0 = FindSplinePoint(ijd);
                    _lastSplineT1 = FindSplinePoint(ijd + 1L);
                    if (Regular || _lastStep < 1e-4)
                        break;
                    var v1 = GetHermiteInternal(_lastSplineT0, _lastSplineT1, 0.5);
                    var v2 = CalcVal((ijd + 0.5) * _lastStep);
                    // The error is relative to the true midpoint value; the small constant avoids
                    // dividing by zero when that value is the zero vector.
                    var err = (v1 - v2).magnitude / (v2.magnitude + 0.000005);
                    if (err < _epsilon)
                        break;
                    _lastStep /= 2;
                    _stepLevel++;
                }
            }
            jd1 = jd / _lastStep;
            // The fraction of the way through the cell, in [0, 1).
            return GetHermiteInternal(_lastSplineT0, _lastSplineT1, jd1 - Math.Floor(jd1));
        }
    }
}
