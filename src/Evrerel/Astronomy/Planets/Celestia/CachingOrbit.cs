using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Orbit that keeps the last position and velocity it computed, keyed by the Julian date.
    /// </summary>
    public abstract class CachingOrbit : Orbit
    {
        /// <summary>
        /// Step in days of the central difference used by the default computeVelocity.
        /// </summary>
        protected const double VelocityStep = 1.0 / 1440.0;

        private double lastPositionTime = double.NaN;
        private Vector3D lastPosition;
        private double lastVelocityTime = double.NaN;
        private Vector3D lastVelocity;

        public abstract Vector3D computePosition(double jd);

        /// <summary>
        /// Velocity in km per day.
        /// </summary>
        public virtual Vector3D computeVelocity(double jd)
        {
            Vector3D p0 = computePosition(jd - VelocityStep);
            Vector3D p1 = computePosition(jd + VelocityStep);
            return (p1 - p0) / (2.0 * VelocityStep);
        }

        public override Vector3D positionAtTime(double jd)
        {
            if (jd != lastPositionTime)
            {
                lastPosition = computePosition(jd);
                lastPositionTime = jd;
            }
            return lastPosition;
        }

        public override Vector3D velocityAtTime(double jd)
        {
            if (jd != lastVelocityTime)
            {
                lastVelocity = computeVelocity(jd);
                lastVelocityTime = jd;
            }
            return lastVelocity;
        }
    }
}
