/*
 * Double-precision 3D vector with arithmetic, distances, angles, quaternion rotation and
 * conversions to and from Unity's float vectors. Equality is approximate: two vectors are equal
 * when their squared distance is below a fixed threshold, and both Equals methods go through that
 * operator. Quaternion rotation and the Vector3 conversions fill static fields and return them by
 * value, so each caller gets its own copy.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib
{
    [Serializable]
    public struct Vector3D : IEquatable<Vector3D>
    {
        public double x;
        public double y;
        public double z;

        public Vector3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double magnitude { get { return Magnitude(this); } }

        public double sqrMagnitude { get { return SqrMagnitude(this); } }

        public Vector3D normalized
        {
            get
            {
                var l = Math.Sqrt(x * x + y * y + z * z);
                // A zero-length vector is returned unchanged instead of dividing by zero;
                // Normalize does the same.
                if (l > 0) { return new Vector3D(x / l, y / l, z / l); }
                return this;
            }
        }

        public Vector3D orthogonal
        {
            get
            {
                // The dot product with the input is xy + xz − xy + yz − xz − yz = 0, so the result
                // is perpendicular. It is the zero vector for (1, -1, 1) and its multiples.
                return new Vector3D(y + z, -x + z, -x - y);
            }
        }

        public static double Dot(Vector3D lhs, Vector3D rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

        public static Vector3D Cross(Vector3D lhs, Vector3D rhs)
        {
            return new Vector3D(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
        }

        public static Vector3D Normalize(Vector3D value)
        {
            var m = Magnitude(value);
            return m > 0 ? (Vector3D)(value / Magnitude(value)) : value;
        }

        public static double Magnitude(Vector3D a) { return Math.Sqrt(Dot(a, a)); }

        public static double SqrMagnitude(Vector3D a) { return Dot(a, a); }

        /// <summary>
        /// The ref overloads avoid copying the structs; the by-value overloads simply forward to
        /// them.
        /// </summary>
        public static double SqrDistance(ref Vector3D a, ref Vector3D b)
        {
            var diff_x = a.x - b.x;
            var diff_y = a.y - b.y;
            var diff_z = a.z - b.z;
            return diff_x * diff_x + diff_y * diff_y + diff_z * diff_z;
        }

        public static double SqrDistance(Vector3D a, Vector3D b)
        {
            return SqrDistance(ref a, ref b);
        }

        public static double Distance(ref Vector3D a, ref Vector3D b)
        {
            return Math.Sqrt(SqrDistance(ref a, ref b));
        }

        public static double Distance(Vector3D a, Vector3D b)
        {
            return Distance(ref a, ref b);
        }

        public static double Angle(Vector3D from, Vector3D to)
        {
            var fm = from.magnitude;
            var tm = to.magnitude;

            // An angle involving a zero vector is reported as 0.
            if (fm == 0 || tm == 0) { return 0; }

            var fromn = from / fm;
            var ton = to / tm;
            var sd = Distance(ref fromn, ref ton);
            // For unit vectors the chord length is 2·sin(θ/2), so small angles use asin, which
            // stays precise where acos of a dot near 1 does not. For (1,0,0) to (0,1,0) the chord
            // is √2 ≥ 0.5, so the result is acos(0) = π/2. The clamp keeps rounding from pushing
            // acos outside its domain.
            var angle = sd < .5 ? Math.Asin(sd / 2) * 2 : Math.Acos(MathEx.clamp(Dot(fromn, ton), -1, 1));

            return angle;
        }

        public static double DistanceToSegment(Vector3D vert, Vector3D vert1, Vector3D vert2)
        {
            var vert1_2 = vert2 - vert1;

            var L2 = Dot(vert1_2, vert1_2);
            var vert1_v = vert - vert1;

            var dot_product = Dot(vert1_v, vert1_2);

            // dot/L2 is where the projection falls along the segment. At 1 or more the nearest
            // point is vert2, at 0 or less it is vert1, and otherwise the perpendicular offset is
            // used. For vert (1,1,0) and segment (0,0,0)–(2,0,0): L2 = 4, dot = 2, offset (0,1,0),
            // distance 1. A zero-length segment gives L2 = 0 and falls through to the distance to
            // vert2.
            var res = dot_product < L2 ? (dot_product > 0 ? vert1_v - vert1_2 * dot_product / L2 : vert1_v) : vert - vert2;

            return res.magnitude;
        }

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3D operator *(Vector3D a, double d)
        {
            return new Vector3D(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3D operator *(double d, Vector3D a)
        {
            return a * d;
        }

        public static Vector3D operator /(Vector3D a, double d)
        {
            // Divides by multiplying with the reciprocal, so d = 0 yields infinite or NaN
            // components.
            return a * (1 / d);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3D operator -(Vector3D a)
        {
            return new Vector3D(-a.x, -a.y, -a.z);
        }

        /// <summary>
        /// Computes q·v·q⁻¹ using the conjugate of q as its inverse, so q must have unit length to
        /// give a pure rotation. The first step forms q·v as (iw, ix, iy, iz).
        /// </summary>
        public static Vector3D operator *(QuaternionD q, Vector3D v)
        {
            var iw = -q.x * v.x - q.y * v.y - q.z * v.z;
            var ix = q.w * v.x + q.y * v.z - q.z * v.y;
            var iy = q.w * v.y + q.z * v.x - q.x * v.z;
            var iz = q.w * v.z + q.x * v.y - q.y * v.x;

            QVProduct.x = -iw * q.x + ix * q.w - iy * q.z + iz * q.y;
            QVProduct.y = -iw * q.y + iy * q.w - iz * q.x + ix * q.z;
            QVProduct.z = -iw * q.z + iz * q.w - ix * q.y + iy * q.x;

            return QVProduct;
        }

        public static Vector3D operator *(Vector3D v, QuaternionD q)
        {
            return q * v;
        }

        public static bool operator ==(Vector3D lhs, Vector3D rhs)
        {
            // The threshold is compared against the squared distance; != is its exact complement.
            return SqrDistance(ref lhs, ref rhs) < 9.999999439624929e-11;
        }

        public static bool operator !=(Vector3D lhs, Vector3D rhs)
        {
            return SqrDistance(ref lhs, ref rhs) >= 9.999999439624929e-11;
        }

        public override bool Equals(object obj)
        {
            // A boxed value of any other type is never equal.
            return obj is Vector3D && (Vector3D)obj == this;
        }

        public bool Equals(Vector3D other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public static Vector3D back { get { return new Vector3D(0, 0, -1); } }
        public static Vector3D down { get { return new Vector3D(0, -1, 0); } }
        public static Vector3D forward { get { return new Vector3D(0, 0, 1); } }
        public static Vector3D left { get { return new Vector3D(-1, 0, 0); } }
        public static Vector3D one { get { return new Vector3D(1, 1, 1); } }
        public static Vector3D right { get { return new Vector3D(1, 0, 0); } }
        public static Vector3D up { get { return new Vector3D(0, 1, 0); } }
        public static Vector3D zero { get { return new Vector3D(.0, .0, .0); } }

        static Vector3D QVProduct = zero;

        static Vector3 vector3 = Vector3.zero;
        /// <summary>
        /// Components are narrowed to float, so precision beyond float is lost.
        /// </summary>
        public static explicit operator Vector3(Vector3D v)
        {
            vector3.x = (float)v.x;
            vector3.y = (float)v.y;
            vector3.z = (float)v.z;
            return vector3;
        }

        static Vector3D vector3D = zero;
        public static implicit operator Vector3D(Vector3 v)
        {
            vector3D.x = v.x;
            vector3D.y = v.y;
            vector3D.z = v.z;
            return vector3D;
        }


        public static explicit operator Vector2(Vector3D v)
        {
            // Converts through Vector3, so z is dropped.
            return (Vector2)new Vector3((float)v.x, (float)v.y);
        }

        public static implicit operator Vector3D(Vector2 v)
        {
            // z is set to 0.
            return new Vector3D(v.x, v.y, .0);
        }

        public string ToString(string format)
        {
            // The format string is applied to each component separately; the parameterless
            // overload uses four decimals.
            return string.Format("({0}, {1}, {2})", x.ToString(format), y.ToString(format), z.ToString(format));
        }

        public override string ToString()
        {
            return string.Format("({0:F4}, {1:F4}, {2:F4})", x, y, z);
        }

        /// <summary>
        /// Multiplies component by component, not a dot or cross product.
        /// </summary>
        public static Vector3D Scale(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
