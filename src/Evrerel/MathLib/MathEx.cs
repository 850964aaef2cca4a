using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.MathLib
{
    /// <summary>
    /// Scalar helpers of the library: clamping, remainders that never go negative, angle units,
    /// longitude/latitude on the unit sphere (y up) and the cubic Hermite spline.
    /// </summary>
    public static class MathEx
    {
        public const double deg2rad = Math.PI / 180.0;
        public const double rad2deg = 180.0 / Math.PI;
        public const double Deg2Rad = deg2rad;
        public const double Rad2Deg = rad2deg;

        public static float SRandomValue
        {
            get { return UnityEngine.Random.value * 2f - 1f; }
        }

        public static double clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static double clamp01(double value)
        {
            return clamp(value, 0.0, 1.0);
        }

        public static float clamp01(float value)
        {
            return clamp(value, 0f, 1f);
        }

        /// <summary>
        /// a modulo b in [0, b) for a positive b.
        /// </summary>
        public static double Remainder(double a, double b)
        {
            var r = a - b * Math.Floor(a / b);
            return r >= b ? 0 : r;
        }

        public static int Remainder(this int a, int b)
        {
            var r = a % b;
            return r < 0 ? r + b : r;
        }

        /// <summary>
        /// Angle in radians brought into (-PI, PI].
        /// </summary>
        public static double CircleRemainder(double angle)
        {
            return -Remainder(Math.PI - angle, 2 * Math.PI) + Math.PI;
        }

        public static float CircleRemainder(float angle)
        {
            return (float)CircleRemainder((double)angle);
        }

        /// <summary>
        /// a brought into [0, b) for a positive b, as on a circle of length b.
        /// </summary>
        public static float CircleRemainder(this float a, float b)
        {
            return (float)Remainder(a, b);
        }

        /// <summary>
        /// Angle in radians brought into (-PI, PI].
        /// </summary>
        public static double toPI(double angle)
        {
            return CircleRemainder(angle);
        }

        public static Vector3D LonLatDegToDecart(double lon, double lat)
        {
            var lo = lon * deg2rad;
            var la = lat * deg2rad;
            return new Vector3D(Math.Cos(la) * Math.Cos(lo), Math.Sin(la), Math.Cos(la) * Math.Sin(lo));
        }

        /// <summary>
        /// Longitude from +Z towards -X, a quarter turn behind the one LonLatDegToDecart takes: the
        /// info camera's ScreenToLonLat adds the quarter back.
        /// </summary>
        public static void DecartToLonLatDeg(Vector3D v, out double lon, out double lat)
        {
            var m = v.magnitude;
            lon = m > 0 ? Math.Atan2(-v.x, v.z) * rad2deg : 0;
            lat = m > 0 ? Math.Asin(clamp(v.y / m, -1.0, 1.0)) * rad2deg : 0;
        }

        public static Vector2 DecartToLonLatDeg(Vector3D v)
        {
            double lon, lat;
            DecartToLonLatDeg(v, out lon, out lat);
            return new Vector2((float)lon, (float)lat);
        }

        /// <summary>
        /// A local point of an object at position (kept in double), turned and scaled as the object.
        /// </summary>
        public static Vector3D TransformPoint(Vector3 local, Vector3D position, Quaternion rotation, Vector3 scale)
        {
            return position + (Vector3D)(rotation * Vector3.Scale(local, scale));
        }

        public static Vector3D InverseTransformPoint(Vector3 world, Vector3D position, Quaternion rotation, Vector3 scale)
        {
            Vector3 p = Quaternion.Inverse(rotation) * (Vector3)((Vector3D)world - position);
            return new Vector3D(p.x / scale.x, p.y / scale.y, p.z / scale.z);
        }

        /// <summary>
        /// value's place between from and to, carried onto targetFrom..targetTo and kept inside it.
        /// </summary>
        public static float RemapToRange(float value, float from, float to, float targetFrom, float targetTo)
        {
            return Mathf.Lerp(targetFrom, targetTo, Mathf.Clamp01((value - from) / (to - from)));
        }

        /// <summary>
        /// Cubic Hermite curve from y1 to y2 over the time T with the slopes dy1 and dy2, at the time t.
        /// </summary>
        public static double Spline(double y1, double y2, double dy1, double dy2, double T, double t)
        {
            var s = t / T;
            var s2 = s * s;
            var s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * y1 + (s3 - 2 * s2 + s) * T * dy1 + (-2 * s3 + 3 * s2) * y2 + (s3 - s2) * T * dy2;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                var tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// Moves value towards target by step at most, never past it; true when it was already
        /// there.
        /// </summary>
        public static bool go_to(ref float value, float target, float step)
        {
            if (value == target)
                return true;
            value = value < target ? Math.Min(value + step, target) : Math.Max(value - step, target);
            return false;
        }

        /// <summary>
        /// Moves value by delta, or onto target when that is nearer.
        /// </summary>
        public static void go_to(ref Vector3 value, Vector3 target, Vector3 delta)
        {
            value = (target - value).sqrMagnitude <= delta.sqrMagnitude ? target : value + delta;
        }

        /// <summary>
        /// A world direction seen by a camera of that rotation, whose half height is seen under the
        /// given tangent: x and y in pixels from the screen's centre, z the depth along the view.
        /// </summary>
        public static Vector3D WorldToScreenCenteredPoint(Vector3D world, QuaternionD rotation, double tan)
        {
            var p = QuaternionD.Inverse(rotation) * world;
            var k = Screen.height / 2.0 / tan / p.z;
            return new Vector3D(p.x * k, p.y * k, p.z);
        }

        /// <summary>
        /// The world direction (not normalized) under a point given in pixels from the screen's
        /// centre: the inverse of WorldToScreenCenteredPoint.
        /// </summary>
        public static Vector3D ScreenCenteredToWorldPoint(Vector3D screen, QuaternionD rotation, double tan)
        {
            var k = tan / (Screen.height / 2.0);
            return rotation * new Vector3D(screen.x * k, screen.y * k, 1);
        }

        /// <summary>
        /// The world direction (not normalized) under a point given in screen pixels.
        /// </summary>
        public static Vector3D ScreenToWorldPoint(Vector3D screen, QuaternionD rotation, double tan)
        {
            return ScreenCenteredToWorldPoint(new Vector3D(screen.x - Screen.width / 2.0, screen.y - Screen.height / 2.0, 0), rotation, tan);
        }

        /// <summary>
        /// How far a point in pixels from the screen's centre lies towards the screen's borders: 0 at
        /// the centre, 1 on the nearest border it heads for, more outside.
        /// </summary>
        public static double DistanceFromScreenBorders(Vector3D screen)
        {
            return Math.Max(Math.Abs(screen.x) / (Screen.width / 2.0), Math.Abs(screen.y) / (Screen.height / 2.0));
        }

        /// <summary>
        /// Radians by which the forward direction of a rotation lies above the horizon of a frame
        /// (the plane across the frame's up).
        /// </summary>
        public static double RotationLiftOverHorizont(QuaternionD rotation, QuaternionD frame)
        {
            return Math.Asin(clamp(Vector3D.Dot((rotation * Vector3D.forward).normalized, frame * Vector3D.up), -1.0, 1.0));
        }

        /// <summary>
        /// Whether a point in pixels from the screen's centre lies on the screen.
        /// </summary>
        public static bool CheckIsOnScreen(Vector3 screen)
        {
            return Math.Abs(screen.x) <= Screen.width / 2f && Math.Abs(screen.y) <= Screen.height / 2f;
        }

        public static float SqrDistance(ref Vector3 a, ref Vector3 b)
        {
            return (a - b).sqrMagnitude;
        }
    }
}
