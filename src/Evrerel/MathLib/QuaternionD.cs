/*
 * A double-precision quaternion with builders from angles, axes and directions, the Hamilton
 * product, interpolation and conversion to and from the engine's float Quaternion. Normalize and
 * Inverse return the identity for a zero quaternion instead of dividing by zero, and most builders
 * return unit results through Normalize. LookRotation builds an orthonormal basis and hands it to
 * FromAxes, which chooses the branch of the matrix-to-quaternion conversion with the largest
 * divisor.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib
{
    /// <summary>
    /// Double precision rotation with the engine's conventions: Hamilton product, q * v rotates v.
    /// Angles are in radians.
    /// </summary>
    [Serializable]
    public struct QuaternionD
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public QuaternionD(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionD identity { get { return new QuaternionD(0, 0, 0, 1); } }

        public static QuaternionD operator *(QuaternionD a, QuaternionD b)
        {
            // In a * b, b is applied to a vector first and a second.
            return new QuaternionD(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static double Dot(QuaternionD a, QuaternionD b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static QuaternionD AngleAxis(double angle, Vector3D axis)
        {
            // The axis is normalized here, so any nonzero length gives the same rotation.
            axis = axis.normalized;
            var s = Math.Sin(angle * 0.5);
            return new QuaternionD(axis.x * s, axis.y * s, axis.z * s, Math.Cos(angle * 0.5));
        }

        public static QuaternionD XRotation(double angle)
        {
            return new QuaternionD(Math.Sin(angle * 0.5), 0, 0, Math.Cos(angle * 0.5));
        }

        public static QuaternionD YRotation(double angle)
        {
            return new QuaternionD(0, Math.Sin(angle * 0.5), 0, Math.Cos(angle * 0.5));
        }

        public static QuaternionD ZRotation(double angle)
        {
            return new QuaternionD(0, 0, Math.Sin(angle * 0.5), Math.Cos(angle * 0.5));
        }

        /// <summary>
        /// The conjugate equals the inverse only for unit quaternions.
        /// </summary>
        public static QuaternionD Conjugate(QuaternionD q)
        {
            return new QuaternionD(-q.x, -q.y, -q.z, q.w);
        }

        public static QuaternionD Inverse(QuaternionD q)
        {
            // Dividing the conjugate by the squared norm makes the inverse valid for quaternions
            // of any nonzero length.
            var n = Dot(q, q);
            if (n <= 0)
                return identity;
            return new QuaternionD(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static QuaternionD Normalize(QuaternionD q)
        {
            var n = Math.Sqrt(Dot(q, q));
            if (n <= 0)
                return identity;
            return new QuaternionD(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        public QuaternionD normalized { get { return Normalize(this); } }

        /// <summary>
        /// The rotation as an angle in radians (0 to PI, the shorter way) about an axis; the identity
        /// gives the up axis.
        /// </summary>
        public void GetAxisAngle(out Vector3D axis, out double angle)
        {
            // Flipping to w >= 0 gives the same rotation by the shorter way; Min keeps a w rounded
            // above 1 from making Acos return NaN.
            var q = w < 0 ? new QuaternionD(-x, -y, -z, -w).normalized : normalized;
            angle = 2.0 * Math.Acos(Math.Min(q.w, 1.0));
            var s = Math.Sqrt(Math.Max(0.0, 1.0 - q.w * q.w));
            // Near a zero angle the axis is undefined, so the up axis is returned.
            axis = s < 1e-12 ? Vector3D.up : new Vector3D(q.x / s, q.y / s, q.z / s);
        }

        /// <summary>
        /// Angle between two rotations, in radians.
        /// </summary>
        public static double Angle(QuaternionD a, QuaternionD b)
        {
            // Abs is used because q and -q are the same rotation: a dot of -1 gives an angle of 0.
            var d = Math.Min(Math.Abs(Dot(a.normalized, b.normalized)), 1.0);
            return 2.0 * Math.Acos(d);
        }

        public static QuaternionD Slerp(QuaternionD a, QuaternionD b, double t)
        {
            // Clamping t prevents extrapolation beyond a and b.
            t = t < 0 ? 0 : (t > 1 ? 1 : t);
            var cos = Dot(a, b);
            // Negating b when the dot is negative makes the blend take the shorter arc.
            if (cos < 0)
            {
                cos = -cos;
                b = new QuaternionD(-b.x, -b.y, -b.z, -b.w);
            }
            double k0, k1;
            // When the inputs are nearly equal, sin(angle) approaches zero, so a linear blend is
            // used and the final Normalize corrects its length.
            if (cos > 0.9999995)
            {
                k0 = 1 - t;
                k1 = t;
            }
            else
            {
                var angle = Math.Acos(cos);
                var sin = Math.Sin(angle);
                k0 = Math.Sin((1 - t) * angle) / sin;
                k1 = Math.Sin(t * angle) / sin;
            }
            return Normalize(new QuaternionD(a.x * k0 + b.x * k1, a.y * k0 + b.y * k1, a.z * k0 + b.z * k1, a.w * k0 + b.w * k1));
        }

        /// <summary>
        /// Rotation that turns +z to forward and +y as close as it can to up.
        /// </summary>
        public static QuaternionD LookRotation(Vector3D forward, Vector3D up)
        {
            var f = forward.normalized;
            // A zero forward vector gives the identity.
            if (f.sqrMagnitude == 0)
                return identity;
            var r = Vector3D.Cross(up, f);
            // When up is parallel to forward the cross product vanishes, and a vector
            // perpendicular to f takes the place of up.
            if (r.sqrMagnitude < 1e-24)
                r = Vector3D.Cross(f.orthogonal, f);
            r = r.normalized;
            // The cross of two perpendicular unit vectors is already unit length, so u needs no
            // normalizing.
            var u = Vector3D.Cross(f, r);
            return FromAxes(r, u, f);
        }

        public static QuaternionD LookRotation(Vector3D forward)
        {
            return LookRotation(forward, Vector3D.up);
        }

        public static QuaternionD FromToRotation(Vector3D from, Vector3D to)
        {
            var f = from.normalized;
            var t = to.normalized;
            var d = Vector3D.Dot(f, t);
            // For opposite vectors the cross product vanishes, so the result is a half turn about
            // any axis perpendicular to from.
            if (d < -0.999999999)
                return AngleAxis(Math.PI, f.orthogonal);
            var c = Vector3D.Cross(f, t);
            // The half-angle form: (cross, 1 + dot) normalized rotates f onto t. From x to y, c =
            // (0, 0, 1) and d = 0, giving (0, 0, 1, 1)/√2, a quarter turn about z.
            return Normalize(new QuaternionD(c.x, c.y, c.z, 1 + d));
        }

        // Rotation whose columns are the axes r, u, f.
        static QuaternionD FromAxes(Vector3D r, Vector3D u, Vector3D f)
        {
            double m00 = r.x, m01 = u.x, m02 = f.x;
            double m10 = r.y, m11 = u.y, m12 = f.y;
            double m20 = r.z, m21 = u.z, m22 = f.z;
            var trace = m00 + m11 + m22;
            QuaternionD q;
            // Branching on the positive trace, or else on the largest diagonal term, keeps s well
            // away from zero.
            if (trace > 0)
            {
                var s = Math.Sqrt(trace + 1.0) * 2;
                q = new QuaternionD((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25 * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                var s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                q = new QuaternionD(0.25 * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                var s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                q = new QuaternionD((m01 + m10) / s, 0.25 * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                var s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                q = new QuaternionD((m02 + m20) / s, (m12 + m21) / s, 0.25 * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        /// <summary>
        /// Right-handed to left-handed: the rotation mirrored across the x axis.
        /// </summary>
        public static QuaternionD Rh2Lh(QuaternionD q)
        {
            return new QuaternionD(q.x, -q.y, -q.z, q.w);
        }

        public static QuaternionD Rh2Lh2(QuaternionD q)
        {
            q.y = -q.y;
            q.z = -q.z;
            return q;
        }

        public static explicit operator Quaternion(QuaternionD q)
        {
            // The narrowing casts lose precision.
            return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w);
        }

        public static explicit operator QuaternionD(Quaternion q)
        {
            return new QuaternionD(q.x, q.y, q.z, q.w);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2}, {3})", x, y, z, w);
        }
    }
}
