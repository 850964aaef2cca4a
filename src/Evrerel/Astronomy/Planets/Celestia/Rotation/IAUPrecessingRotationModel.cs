using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
    /// <summary>
    /// IAU WGCCRE rotation: north pole right ascension and declination (degrees, with rates in
    /// degrees per Julian century) and prime meridian W (degrees, rate in degrees per day), all
    /// counted from J2000 TDB. Meant for bodies whose body frame is J2000EquatorFrame.
    /// </summary>
    public class IAUPrecessingRotationModel : RotationModel
    {
        private double poleRA;
        private double poleRARate;
        private double poleDec;
        private double poleDecRate;
        private double meridianAtEpoch;
        private double rotationRate;

        public IAUPrecessingRotationModel(double poleRA, double poleRARate, double poleDec, double poleDecRate,
                                          double meridianAtEpoch, double rotationRate)
        {
            this.poleRA = poleRA;
            this.poleRARate = poleRARate;
            this.poleDec = poleDec;
            this.poleDecRate = poleDecRate;
            this.meridianAtEpoch = meridianAtEpoch;
            this.rotationRate = rotationRate;
        }

        public double Period
        {
            get { return 360.0 / rotationRate; }
        }

        public QuaternionD ComputeSpin(double t)
        {
            double d = t - 2451545.0;
            double w = MathEx.Remainder(meridianAtEpoch + rotationRate * d, 360.0);
            return QuaternionD.YRotation(-w * MathEx.deg2rad);
        }

        public QuaternionD ComputeEquatorOrientation(double t)
        {
            double T = (t - 2451545.0) / 36525.0;
            return EquatorialPoleOrientation(poleRA + poleRARate * T, poleDec + poleDecRate * T);
        }

        /// <summary>
        /// Orientation of an equator whose pole has the given J2000 right ascension and
        /// declination (degrees). Its x axis is the equator's ascending node on the J2000 equator,
        /// from which the IAU counts W. BaseBodyMath puts the body frame's rotation F in front
        /// (F * q), so the rotation E from the J2000 equator to the body equator is returned as
        /// F⁻¹·E·F, which makes the product E·F, the ecliptic to body equator rotation.
        /// </summary>
        internal static QuaternionD EquatorialPoleOrientation(double raDeg, double decDeg)
        {
            QuaternionD equatorToBody = QuaternionD.XRotation((decDeg - 90.0) * MathEx.deg2rad)
                                        * QuaternionD.YRotation(-(raDeg + 90.0) * MathEx.deg2rad);
            QuaternionD frame = J2000EquatorFrame.J2000EquatorFrameRotation;
            return QuaternionD.Conjugate(frame) * equatorToBody * frame;
        }
    }
}
