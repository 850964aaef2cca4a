/*
 * Computes a body's position from an Orbit: the orbit position is scaled, rotated out of the orbit
 * frame at the same date and mirrored in x. The rotation model and frames are stored for the base
 * class's spin and equator orientation. Two fixed frames are also defined, a constant-tilt J2000
 * equator frame and an identity ecliptic frame, shared as static instances.
 */
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{
    public class BodyMath : BaseBodyMath
    {
        Orbit _orbit;
        public BodyMath(Orbit orbit, RotationModel rotation, ReferenceFrame bodyFrame, ReferenceFrame orbitFrame)
        {
            _orbit = orbit;
            _rotation = rotation;
            _bodyFrame = bodyFrame;
            _orbitFrame = orbitFrame;

            orbitPeriod = _orbit.getPeriod();
            // The bounding radius uses the same factor as GetPosition, so OrbitSize stays in the
            // units of returned positions.
            orbitSize = _orbit.getBoundingRadius() * 0.0001569612305760477;
        }

        public BodyMath(Orbit orbit, RotationModel rotation, ReferenceFrame bodyFrame, IBodyMath parent) : this(orbit, rotation, bodyFrame, new BodyMeanEquatorFrame(parent))
        { }
        /// <summary>
        /// Each frame gets its own BodyMeanEquatorFrame instance for the same parent.
        /// </summary>
        public BodyMath(Orbit orbit, RotationModel rotation, IBodyMath parent) : this(orbit, rotation, new BodyMeanEquatorFrame(parent), new BodyMeanEquatorFrame(parent))
        { }

        public override Vector3D GetPosition(double jd)
        {
            Vector3D position = _orbit.positionAtTime(jd);//position in the frame of the parent did not correspond to the position in space
            position *= 0.0001569612305760477;

            var rotation = _orbitFrame.getOrientation(jd);
            // The conjugate applies the inverse of the orbit-frame orientation.
            position = QuaternionD.Conjugate(rotation) * position;
            // Negating x mirrors the vector, switching the handedness of the coordinates.
            position.x = -position.x;
            return position;
        }

        public static J2000EquatorFrame EquatorFrame = new J2000EquatorFrame();
        public static J2000EclipticFrame EclipticFrame = new J2000EclipticFrame();

    }

    public class J2000EquatorFrame : ReferenceFrame
    {
        static public QuaternionD J2000EquatorFrameRotation = QuaternionD.XRotation(
                0.4090928022894658);//= Тета = 23.43928111°
        public J2000EquatorFrame()
        { }

        /// <summary>
        /// The tjd argument is ignored; the tilt is the same for every date.
        /// </summary>
        public QuaternionD getOrientation(double tjd)
        {
            return J2000EquatorFrameRotation;
        }
    }
    public class J2000EclipticFrame : ReferenceFrame
    {
        public J2000EclipticFrame()
        { }

        public QuaternionD getOrientation(double tjd)
        {
            return QuaternionD.identity;
        }
    }
}
