using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Builds the BodyMath of a moon: the orbit on the J2000 equator, and a spin about the orbit's
    /// pole at the epoch that keeps longitude 0 towards the planet.
    /// </summary>
    static class SatelliteSystem
    {
        public static IBodyMath Create(SatelliteOrbit orbit)
        {
            return Create(orbit, 0.0, 2451545.0);
        }

        /// <summary>
        /// A rotation period of 0 means synchronous rotation.
        /// </summary>
        public static IBodyMath Create(SatelliteOrbit orbit, double rotationPeriod, double epoch)
        {
            QuaternionD toEcliptic = QuaternionD.Conjugate(J2000EquatorFrame.J2000EquatorFrameRotation);
            Vector3D r = toEcliptic * orbit.computePosition(epoch);
            Vector3D v = toEcliptic * orbit.computeVelocity(epoch);
            Vector3D pole = Vector3D.Cross(r, v).normalized;

            double inclination = Math.Acos(MathEx.clamp(pole.y, -1.0, 1.0));
            double node = Math.Atan2(pole.x, pole.z);
            QuaternionD equator = QuaternionD.XRotation(-inclination) * QuaternionD.YRotation(-node);
            Vector3D toPlanet = equator * (-r.normalized);
            double offset = Math.Atan2(-toPlanet.z, toPlanet.x);

            double period = rotationPeriod != 0.0 ? rotationPeriod : orbit.getPeriod();
            var rotation = new Rotation.UniformRotationModel(period, offset * MathEx.rad2deg, epoch,
                                                             inclination * MathEx.rad2deg, node * MathEx.rad2deg);
            return new BodyMath(orbit, rotation, BodyMath.EclipticFrame, BodyMath.EquatorFrame);
        }
    }
}
