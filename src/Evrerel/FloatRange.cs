/*
 * A float interval stored as a start and a length, with High computed from them. Equality and
 * hashing both use exactly Low and Length, so equal ranges hash alike.
 */
using System;
namespace Evrerel{
public struct FloatRange : IEquatable<FloatRange>
{
    public FloatRange(float low, float length) : this()
    {
            this.Low = low;
            this.Length = length;
    }
    public float Low { get ; private set; }
    /// <summary>
    /// Float rounding means CreateFromBounds(a, b).High may differ slightly from b.
    /// </summary>
    public float High { get { return Low + Length; } }
    public float Length { get; private set; }

    public static FloatRange CreateFromBounds(float low, float high)
    {
        // CreateFromBounds(2, 5) gives Low 2 and Length 3; if high is below low, Length is
        // negative and the bounds are not swapped.
        return new FloatRange{ Low = low, Length = high - low };
    }

    public override string ToString()
    {
        return string.Format("({0} ; {1})", Low, High);
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        if (!(obj is FloatRange))
            return false;
        return Equals((FloatRange)obj);
    }

    public override int GetHashCode()
    {
        return Low.GetHashCode() ^ Length.GetHashCode();
    }

    public bool Equals(FloatRange rhs)
    {
        return this.Low == rhs.Low && this.Length == rhs.Length;
    }

    public static bool operator ==(FloatRange lhs, FloatRange rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator !=(FloatRange lhs, FloatRange rhs)
    {
        return !lhs.Equals(rhs);
    }
}
}
