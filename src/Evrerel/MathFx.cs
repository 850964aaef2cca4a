/*
 * Stateless static math helpers: quaternion handedness conversions, angle wrapping and blending,
 * random and damped scalars, point transforms and 2D segment tests. The angle helpers work in
 * radians through MathEx.CircleRemainder, except RecalcMediumAngleInDegrees, which converts from
 * and back to degrees.
 */
using System;
using UnityEngine;

namespace Evrerel
{
	namespace MathLib {
		public class Mathfx {
			public Mathfx()
			{

			}
	
	        /// <summary>
	        /// Negates the vector part; for a unit quaternion this is the inverse rotation.
	        /// </summary>
	        public static Quaternion Conjugate(Quaternion q) {
				return new Quaternion(-q.x, -q.y, -q.z, q.w);
			}

			public static Quaternion QuaternionFromMatrix(Matrix4x4 m) {
				// Adapted from: http://www.euclideanspace.com/maths/geometry/rotations/conversions/matrixToQuaternion/index.htm
		        var q = new Quaternion();
		        // Max(0, ...) stops rounding error from reaching Sqrt as a negative. For the
		        // identity matrix w is sqrt(4)/2 = 1 and x, y, z are 0.
		        q.w = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] + m[1,1] + m[2,2] ) ) / 2; 
		        q.x = Mathf.Sqrt( Mathf.Max( 0, 1 + m[0,0] - m[1,1] - m[2,2] ) ) / 2; 
		        q.y = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] + m[1,1] - m[2,2] ) ) / 2; 
		        q.z = Mathf.Sqrt( Mathf.Max( 0, 1 - m[0,0] - m[1,1] + m[2,2] ) ) / 2; 
		        // Signs come from off-diagonal differences and w stays non-negative; Mathf.Sign
		        // returns 1 for zero, so such a component keeps its sign.
		        q.x *= Mathf.Sign( q.x * ( m[2,1] - m[1,2] ) );
		        q.y *= Mathf.Sign( q.y * ( m[0,2] - m[2,0] ) );
		        q.z *= Mathf.Sign( q.z * ( m[1,0] - m[0,1] ) );
		        return q;
			}

			public static Quaternion Rh2Lh(Quaternion q) {
				var v = q.eulerAngles;
				v.y = -v.y;
				v.z = -v.z;
				return Quaternion.Euler(v);
			}

			public static Quaternion Rh2Lh2(Quaternion q) {
				var v = q;
				v.z = -v.z;
				v.y = -v.y;
				return v;
			}

		/// <summary>
		/// Gives the same result as Rh2Lh2 followed by Conjugate: (x, y, z, w) becomes (x, -y, -z,
		/// w), then (-x, y, z, w).
		/// </summary>
		public static Quaternion Rh2LhAndConjugate(Quaternion q) {
			q.x = -q.x;

			return q;
		}
			#region Interpolation
			/// <summary>
			/// value is not clamped, so start 10, end 20 and value 1.5 give 25.
			/// </summary>
			public static double Lerp(double start, double end, float value){
                    return ((1.0d - value) * start) + (value * end);
			}

            public static double Clamp(double v, double min, double max)
            {
                if (v < min) v = min;
                else if (v > max) v = max;
                return v;
            }

			public static float CorrectFromAngle(float fromAngle, float toAngle) {
				float a1 = MathEx.CircleRemainder(toAngle - fromAngle);
				float a2 = MathEx.CircleRemainder(fromAngle - toAngle);
				// The remainder smaller in magnitude is used as the signed gap, with a2 negated to
				// match a1's direction, and toAngle minus that gap is returned.
				float diff = Mathf.Abs(a1) < Mathf.Abs(a2) ? a1 : -a2;
				return toAngle - diff;
			}

			public static float CorrectFromAngle2(float fromAngle, float toAngle) {
				float a1 = MathEx.CircleRemainder(toAngle);
				float a2 = MathEx.CircleRemainder(fromAngle);
				float dif = a1 - a2;
				// Returns the signed difference of the remainders, shifted one full turn when it
				// exceeds π in magnitude: remainders 0.1 for toAngle and 6.2 for fromAngle give
				// -6.1, then about 0.18.
				if (Mathf.Abs(dif) <= Mathf.PI) {
					return dif;
				}
				if (dif > 0) {
					dif -= 2.0f * Mathf.PI;
				} else {
					dif += 2.0f * Mathf.PI;
				}
				return dif;
			}

			/// <summary>
			/// ¬ычисл€етс€ ближайший угол к toAngle, чтобы при плавном переходе от fromAngle к нему €вно повернуть в нужную сторону.
			/// </summary>
			public static float FindNearestAngle(float fromAngle, float toAngle) {
				float a1 = MathEx.CircleRemainder(toAngle);
				float a2 = MathEx.CircleRemainder(fromAngle);
				float dif = a1 - a2;
				if (Mathf.Abs(dif) <= Mathf.PI) {
					return toAngle;
				}
				if (dif > 0) {
					toAngle -= 2.0f * Mathf.PI;
				} else {
					toAngle += 2.0f * Mathf.PI;
				}
				return toAngle;
			}

			/// <summary>
			/// ¬озвращает дл€ перехода от fromAngle к toAngle направление вращени€. 
			/// 1f - к возрастанию угла, -1f к убыванию.
			/// </summary>
			public static float RotateDirection(float fromAngle, float toAngle) {
				float a1 = MathEx.CircleRemainder(toAngle);
				float a2 = MathEx.CircleRemainder(fromAngle);
				float dif = a1 - a2;
				// When the remainders are more than π apart, fromAngle's remainder moves a full
				// turn so the comparison follows the shorter arc; equal angles give -1 because a1
				// > a2 fails.
				if (Mathf.Abs(dif) > Mathf.PI) {
					if (dif > 0) {
						a2 += 2.0f * Mathf.PI;
					} else {
						a2 -= 2.0f * Mathf.PI;
					}
				}
				return (a1 > a2) ? 1f : -1f;
			}

		    public static float RecalcMediumAngleInDegrees(float a1, float a2, float coef)
		    {
		        a1 *= Mathf.Deg2Rad;
		        a2 *= Mathf.Deg2Rad;
		        var angle1 = MathEx.CircleRemainder(a1);
		        var angle2 = MathEx.CircleRemainder(a2);
		        // angle1 is raised to at least angle2, then angle2 is raised a turn if the gap
		        // tops π, so the blend takes the shorter arc: with remainders of 350° and 10°,
		        // angle2 becomes 370° and coef 0.5 blends to 360°.
		        if (angle1 < angle2) angle1 += 2.0f*Mathf.PI;
                if (angle1 - angle2 > Mathf.PI) angle2 += 2.0F * Mathf.PI;
		        var medangle = MathEx.CircleRemainder(angle1*coef + angle2*(1 - coef));
		        return medangle*Mathf.Rad2Deg;
		    }
		    #endregion

			public static float RandomNumber(System.Random random, float min, float max)
			{
				// Next(0, 100000) yields 0 to 99999, so results lie in [min, max) and max itself
				// is never returned.
				int rand = random.Next(0, 100000);
				return min + (rand * (max-min) / 100000.0f);
			}

			public static bool SmoothDamp(ref float val, float target, ref float speed, float time)
			{
				// Returns true only when val equals target on entry; the call that snaps val to
				// target still returns false, so the next call reports done.
				if (val == target) {
					speed = 0;
					return true;
				}

				// rate is the gap relative to the larger magnitude, or |val| when target is zero,
				// and it shortens the damping time for small gaps; at 0.01 or less val snaps to
				// target. With val 10 and target 5, rate is 0.5.
				float rate = Mathf.Abs(val - target) / Mathf.Max(Mathf.Abs(val), Mathf.Abs(target));
				if (target == 0) rate = Mathf.Abs(val);

				if (rate > 0.01f)
					val = Mathf.SmoothDamp(val, target, ref speed, time * rate); 
				else
					val = target;

				return false;
			}

			//Thanks Unity forum!
			//val: the value to remap. old_min/old_max: original min and max. new_min/new_max: the range they should be remapped to.
			public static float remap_to_range(float val, float old_min, float old_max, float min, float max) 
			{
				// val 5 in 0..10 mapped onto 100..200 gives 150; old_min and old_max must differ.
				return ((val - old_min) / (old_max - old_min) * (max - min)) + min;
			}

			public static Vector3 TransformPoint (Vector3 point, Vector3 position, Quaternion rotation, Vector3 lossyScale) {
				// Applies scale, then rotation, then translation, as a single Unity transform
				// does; InverseTransformPoint undoes these in reverse order, dividing by each
				// scale component.
				return position + rotation * Vector3.Scale(lossyScale, point);
			}

			public static Vector3 InverseTransformPoint (Vector3 point, Vector3 position, Quaternion rotation, Vector3 lossyScale) {
				return Vector3.Scale(new Vector3(1.0f / lossyScale.x, 1.0f / lossyScale.y, 1.0f / lossyScale.z), Quaternion.Inverse(rotation) * (point - position));
			}

			public static bool FasterLineSegmentIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
				var p1p2 = p2 - p1;
				var p3p4 = p3 - p4;
				var p1p3 = p1 - p3;

				// kn/rn and d/rn are the crossing parameters along each segment and must both lie
				// in [0, 1]; the sign tests compare them without dividing. Touching endpoints
				// count as crossing, while rn of exactly zero (parallel or collinear) returns
				// false.
				var kn = p3p4.y*p1p3.x - p3p4.x*p1p3.y;
				var rn = p1p2.y*p3p4.x - p1p2.x*p3p4.y;
				var d =  p1p2.x*p1p3.y - p1p2.y*p1p3.x;

				var denom = rn;
				bool hasIntersection = true;
				if (rn == 0 || denom == 0) {
					hasIntersection = false;
				} else {
					if (rn > 0) {
						if (kn < 0 || kn > rn) {
							hasIntersection = false;
						}
					} else {
						if (kn > 0 || kn < rn) {
							hasIntersection = false;
						}
					}
					if (hasIntersection && denom > 0) {
						if (d < 0 || d > denom) {
							hasIntersection = false;
						}
					} else {
						if (d > 0 || d < denom) {
							hasIntersection = false;
						}
					}
				}

				return hasIntersection;
			}

		    public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
		    {
                float dx1 = p2.x - p1.x;
                float dx2 = p3.x - p4.x;

                // The x and y extents are compared first and disjoint boxes return false; dx2 and
                // dy2 run from p4 to p3, so a positive dx2 means p4 has the smaller x.
                float minX1, maxX1;
                if (dx1 < 0)
                {
                    minX1 = p2.x;
                    maxX1 = p1.x;
                }
                else
                {
                    maxX1 = p2.x;
                    minX1 = p1.x;
                }

                if (dx2 > 0)
                {
                    if (maxX1 < p4.x || p3.x < minX1)
                        return false;
                }
                else
                {
                    if (maxX1 < p3.x || p4.x < minX1)
                        return false;
                }

                float dy1 = p2.y - p1.y;
                float dy2 = p3.y - p4.y;

                float minY1, maxY1;
                if (dy1 < 0)
                {
                    minY1 = p2.y;
                    maxY1 = p1.y;
                }
                else
                {
                    maxY1 = p2.y;
                    minY1 = p1.y;
                }

                if (dy2 > 0)
                {
                    if (maxY1 < p4.y || p3.y < minY1)
                        return false;
                }
                else
                {
                    if (maxY1 < p3.y || p4.y < minY1)
                        return false;
                }

                float dx3 = p1.x - p3.x;
                float dy3 = p1.y - p3.y;

                float numA = dy2 * dx3 - dx2 * dy3;
                float denom = dy1 * dx2 - dx1 * dy2;
                if (denom > 0)
                {
                    if (numA < 0 || numA > denom)
                        return false;
                }
                else
                {
                    if (numA > 0 || numA < denom)
                        return false;
                }

                float numB = dx1 * dy3 - dy1 * dx3;
                if (denom > 0)
                {
                    if (numB < 0 || numB > denom)
                        return false;
                }
                else
                {
                    if (numB > 0 || numB < denom)
                        return false;
                }

                if (denom == 0)
                    // segments run parallel to each other
                    return false;

                // intersection is written only on success, as p1 plus numA/denom of p1→p2: p1
                // (0,0), p2 (2,2), p3 (0,2) and p4 (2,0) give numA -4 and denom -8, so the point
                // is (1, 1).
                float num = numA * dx1;
                intersection.x = p1.x + num / denom;

                num = numA * dy1;
                intersection.y = p1.y + num / denom;

                return true;
            }
        }
	}
}
