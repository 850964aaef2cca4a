using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    /// <summary>
    /// The defaults describe a body valid at every date, with an infinite period and size and no
    /// rotation.
    /// </summary>
    public abstract class BaseBodyMath : IBodyMath
    {
        /// <summary>
        /// Stored positions of the body
        /// </summary>
        protected OrbitCache cache;

        #region double parameters
        /// <summary>
        /// Period of orbiting (in days)
        /// </summary>
        protected double orbitPeriod = double.PositiveInfinity;
        /// <summary>
        /// Linear size of the orbit
        /// </summary>
        protected double orbitSize = double.PositiveInfinity;
        /// <summary>
        /// Beginning of the period jd[minValidDate, maxValidDate]
        /// </summary>
        protected double minValidDate = double.NegativeInfinity;
        /// <summary>
        /// End of the period jd[minValidDate, maxValidDate]
        /// </summary>
        protected double maxValidDate = double.PositiveInfinity;
        /// <summary>
        /// Curvature of the orbit (from 0 to 10000)
        /// </summary>
        protected double curvature = 100;
        #endregion

        /// <summary>
        /// Position in the world space(parent coordinates)
        /// </summary>
        public abstract Vector3D GetPosition(double jd);
        /// <summary>
        /// Period of orbiting (in days)
        /// </summary>
        public virtual double OrbitPeriod(double jd)
        {
            return orbitPeriod;
        }
        /// <summary>
        /// Linear size of the orbit
        /// </summary>
        public virtual double OrbitSize(double jd)
        {
            return orbitSize;
        }

        /// <summary>
        /// Curvature of the orbit (from 0 to 10000)
        /// </summary>
        public virtual double Curvature
        {
            get { return curvature; }
        }

        /// <summary>
        /// Returns false if the planet can't be in the position on this date
        /// </summary>
        public bool Validate(double jd)
        {
            // The range is inclusive at both ends.
            return minValidDate <= jd && jd <= maxValidDate;
        }

        /// <summary>
        /// Stored positions of the body
        /// </summary>
        public OrbitCache Cache
        {
            get { return cache; }
            set { cache = value; }
        }

        /// <summary>
        /// End of the period jd[minValidDate, maxValidDate]
        /// </summary>
        public double MaxValidDate
        {
            get { return maxValidDate; }
            set { maxValidDate = value; }
        }


        /// <summary>
        /// Beginning of the period jd[minValidDate, maxValidDate]
        /// </summary>
        public double MinValidDate
        {
            get { return minValidDate; }
            set { minValidDate = value; }
        }


        protected RotationModel _rotation;
        protected ReferenceFrame _bodyFrame;
        protected ReferenceFrame _orbitFrame;

        public double RotationPeriod
        {
            get { return _rotation == null ? double.PositiveInfinity : _rotation.Period; }
        }

        public virtual bool HasRotation()
        {
            return _rotation != null;
        }

        public virtual QuaternionD GetSpin(double jd)
        {
            return _rotation == null ? QuaternionD.identity : _rotation.ComputeSpin(jd);
        }

        public virtual QuaternionD GetEquatorOrientation(double jd)
        {
            // With no rotation model, the body frame is ignored as well.
            if (_rotation == null) return QuaternionD.identity;
            var q0 = _rotation.ComputeEquatorOrientation(jd);
            if (_bodyFrame == null) return q0;
            var q1 = _bodyFrame.getOrientation(jd);
            // The rotation model's orientation is applied first, then the body frame's.
            return q1 * q0;
        }
    }
}
