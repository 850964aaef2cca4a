using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    /// <summary>
    /// For storage and quick calculation of the planet's position
    /// - on the specified time range
    /// - with the specified accuracy
    /// </summary>
    public class OrbitCache
    {
        /// <summary>
        /// In regular mode the spline step is the orbit period divided into this many parts.
        /// </summary>
        const int SEGMENTS = 256;
        const double MAX_ORBIT_PERIOD = 365250; //1000 years
        private SplineD _spline;
        private bool _isRegular;

        private OrbitCache _parent;
        private IBodyMath _body;

        private Vector3D lastPosition;
        private double lastJD;
        private double _accuracy = 1f;
        /// <summary>
        /// This may be null, in which case positions stay relative to the parent.
        /// </summary>
        private Func<double, Vector3D> GetParentPosition;

        /// <summary>
        /// The body's period and valid dates must already be final, because the constructor
        /// immediately sizes the spline from them.
        /// </summary>
        public OrbitCache(string name, IBodyMath body, Func<double, Vector3D> parentPos, bool regularOrbit, double accuracy)
        {
            _accuracy = accuracy;
            GetParentPosition = parentPos;
            _isRegular = regularOrbit;
            SetBodyMath(body);
        }
        private void SetBodyMath(IBodyMath body)
        {
            _body = body;
            Recalculate();
        }

        void Recalculate()
        {
            _spline = new SplineD();
            _spline.CalcVal = new SplineD.CalcValDelegate(GetOriginalPosition);
            _spline.Regular = _isRegular;
            SetAccuracy(_accuracy);
        }

        /// <summary>
        /// Center of the time interval for which you have to store the position
        /// </summary>
        double MidJD
        {
            get
            {
                double jdMin = _body.MinValidDate;
                double jdMax = _body.MaxValidDate;
                var infMin = double.IsInfinity(jdMin);
                var infMax = double.IsInfinity(jdMax);
                if (infMin && infMax)
                    return 0;
                if (infMin)
                    return jdMax;
                if (infMax)
                    return jdMin;
                return (jdMin + jdMax) / 2;
            }
        }
        /// <summary>
        /// Call again after changing the body's valid dates or period, because the step and hash
        /// limit depend on them. In irregular mode, a period of 3200 days at accuracy 1 gives a
        /// step of 200 days, and any period above MAX_ORBIT_PERIOD uses MAX_ORBIT_PERIOD itself
        /// without dividing by 16.
        /// </summary>
        public void SetAccuracy(double value)
        {
            _accuracy = value;
            var orbitPeriod = OrbitPeriod(MidJD);
            if (_isRegular)
                _spline.Step = orbitPeriod / SEGMENTS;
            else
                _spline.Step = _accuracy * (orbitPeriod > MAX_ORBIT_PERIOD ? MAX_ORBIT_PERIOD : orbitPeriod / 16);

            // The tolerance scales with accuracy; accuracy 1 gives 0.001.
            _spline.SetEpsilon(0.001 * _accuracy);
            int hash = 0;
            if (_isRegular)
            {
                if (orbitPeriod == 0)
                    hash = 1;
                else
                    if (_body is StationaryBodyMath)
                    hash = 1;
                else
                    hash = 512 + 256;
            }
            else
                if (_accuracy == 0)
                hash = 1;
            else
                hash = 500 + 500;
            _spline.SetHashLimit(hash);
        }

        public double Accuracy
        {
            get { return _accuracy; }
        }

        /// <summary>
        /// Retrieving the body position (in the coordinate system of the parent body) 
        /// at a specified time from the array
        /// </summary>
        /// <param name="jd">the time in JulianDate</param>
        /// <returns>position in parent coordinates</returns>
        public Vector3D GetPositionFromCache(double jd)
        {
            // This is a one-entry memo keyed by jd. ResetCache sets lastJD to 0, so a query at jd
            // 0 after a reset returns the stale position.
            if (lastJD != jd)
            {
                // Accuracy 0 or below skips the spline and calls the body model directly.
                lastPosition = _accuracy > 0 ? _spline.GetValue(jd) : _body.GetPosition(jd);
                lastJD = jd;
            }
            return lastPosition;
        }
        public void ResetCache()
        {
            lastJD = 0;
        }
        /// <summary>
        /// Returns the parent-relative position plus the parent's position when that callback is
        /// given.
        /// </summary>
        public Vector3D GetRealPositionFromCache(double jd)
        {
            Vector3D pos = GetPositionFromCache(jd);
            if (GetParentPosition != null)
                pos += GetParentPosition(jd);
            return pos;
        }

        /// <summary>
        /// Retrieving the body position (in the coordinate system of the parent body) 
        /// at a specified time from the original table 
        /// </summary>
        /// <param name="jd">the time in JulianDate</param>
        /// <returns>position in parent coordinates</returns>
        public Vector3D GetOriginalPosition(double jd)
        {
            return _body.GetPosition(jd);
        }

        public bool IsValid(double jd)
        {
            return _body.Validate(jd);
        }

        /// <summary>
        /// Position of the parent body, model of which owns the cache
        /// </summary>
        public Vector3D ParentPosition(double jd)
        {
            return GetParentPosition(jd);
        }

        public double OrbitPeriod(double jd)
        {
            return _body.OrbitPeriod(jd);
        }
        public double OrbitSize(double jd)
        {
            return _body.OrbitSize(jd);
        }

        public double RotationPeriod
        {
            get { return _body.RotationPeriod; }
        }

        /// <summary>
        /// Combines spin and equator orientation, conjugates the result, and converts it to
        /// left-handed form for the scene.
        /// </summary>
        public QuaternionD GetLocalRotation(double jd)
        {
            if (_body.HasRotation())
            {
                var eqOr = _body.GetEquatorOrientation(jd); //attitude in the coordinate system of the body equator 
                var spin = _body.GetSpin(jd); //rotation around own axis
                var finalRotation = QuaternionD.Conjugate(spin * eqOr);
                return QuaternionD.Rh2Lh(finalRotation);
            }
            return QuaternionD.identity;
        }
    }
}
