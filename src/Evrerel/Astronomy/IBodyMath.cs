using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{

    /// <summary>
    /// Mathematical model of celestial body
    /// </summary>
    public interface IBodyMath
    {
        /// <summary>
        /// Position in the world space(parent coordinates)
        /// </summary>
        Vector3D GetPosition(double jd);

        /// <summary>
        /// Period of orbiting (in days)
        /// </summary>
        double OrbitPeriod(double jd);

        /// <summary>
        /// Linear size of the orbit
        /// </summary>
        double OrbitSize(double jd);

        /// <summary>
        /// Curvature of the orbit (from 0 to 10000)
        /// </summary>
        double Curvature
        { get; }

        /// <summary>
        /// Returns false if the planet can't be in the position on this date
        /// </summary>
        bool Validate(double jd);

        /// <summary>
        /// Stored positions of the body
        /// </summary>
        OrbitCache Cache
        { get; set; }

        /// <summary>
        /// End of the period jd[minValidDate, maxValidDate]
        /// </summary>
        double MaxValidDate
        { get; set; }


        /// <summary>
        /// Beginning of the period jd[minValidDate, maxValidDate]
        /// </summary>
        double MinValidDate
        { get; set; }

        /// <summary>
        /// PositiveInfinity means the body has no rotation model.
        /// </summary>
        double RotationPeriod { get; }
        bool HasRotation();
        /// <summary>
        /// Spin around the body's own axis, applied before the equator orientation in
        /// OrbitCache.GetLocalRotation.
        /// </summary>
        QuaternionD GetSpin(double jd);
        QuaternionD GetEquatorOrientation(double jd);
    }
}
