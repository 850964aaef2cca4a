using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
    /// <summary>
    /// Steady spin with a fixed axis. The equator is inclined by inclination (degrees) to the
    /// reference plane of the body frame, crossing it northwards at ascendingNode (degrees); the
    /// pole points along the right-hand rule, so a negative period spins backwards. At epoch (JD)
    /// the prime meridian is offset degrees from that node.
    /// </summary>
    public class UniformRotationModel : RotationModel
    {
        private double period;
        private double offset;
        private double epoch;
        private QuaternionD orientation;

        public UniformRotationModel(double period, double offset, double epoch)
            : this(period, offset, epoch, 0.0, 0.0)
        {
        }

        public UniformRotationModel(double period, double offset, double epoch, double inclination, double ascendingNode)
        {
            this.period = period;
            this.offset = offset * MathEx.deg2rad;
            this.epoch = epoch;
            orientation = QuaternionD.XRotation(-inclination * MathEx.deg2rad) * QuaternionD.YRotation(-ascendingNode * MathEx.deg2rad);
        }

        public double Period
        {
            get { return period; }
        }

        public QuaternionD ComputeSpin(double t)
        {
            if (period == 0.0)
                return QuaternionD.YRotation(-offset);
            double turns = (t - epoch) / period;
            turns -= Math.Floor(turns);
            double angle = MathEx.CircleRemainder(offset + 2.0 * Math.PI * turns);
            return QuaternionD.YRotation(-angle);
        }

        public QuaternionD ComputeEquatorOrientation(double t)
        {
            return orientation;
        }
    }
}
