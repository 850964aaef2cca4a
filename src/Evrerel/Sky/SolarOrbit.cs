/*
 * Binds a body's math model to an OrbitCache and to its parent body, valid within a Julian-date
 * window. The main constructor builds the cache with GetRealParentPosition as its parent-position
 * callback and stores that cache back into bodyMath.Cache, so the model and the cache refer to
 * each other. A parent position is found by asking the parent for its orbit at that date and
 * reading its cached real position. The chain ends at an orbit with no parent, which returns zero.
 * The copy constructor shares the other orbit's cache and model instead of building new ones, and
 * it leaves startJD and finishJD at their infinite defaults.
 */
using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SolarOrbit
    {
        public enum OrbitType
        {
            Orbiting, 
            Stationary, 
            Passing
        }

        public OrbitType orbitType;
        public bool regularOrbit;

        public IBodyMath bodyMath;
        public OrbitCache orbit;

        public BaseSolarObject parent;
        public string name;

        /// <summary>
        /// Shortcut for an Orbiting orbit.
        /// </summary>
        public SolarOrbit(string name, BaseSolarObject parent, IBodyMath bodyMath, bool regularOrbit, double accuracy = 1)
            : this(name, parent, OrbitType.Orbiting, bodyMath, regularOrbit, accuracy)
        { }

        /// <summary>
        /// Start of existence in JD. Default value is Negative Infinity
        /// </summary>
        public double startJD = double.NegativeInfinity;
        /// <summary>
        /// Finish of existence in JD. Default value is Positive Infinity
        /// </summary>
        public double finishJD = double.PositiveInfinity;

        public SolarOrbit(string name, BaseSolarObject parent, OrbitType orbitType, IBodyMath bodyMath, bool regularOrbit, double accuracy = 1)
        {
            this.name = name;
            // parent is assigned before the cache is built, and the callback passed to the cache
            // reads it.
            this.parent = parent;
            orbit = new OrbitCache(name, bodyMath, GetRealParentPosition, regularOrbit, accuracy);
            this.bodyMath = bodyMath;
            // The model gets the same cache instance that this orbit holds in orbit.
            this.bodyMath.Cache = orbit;
            this.orbitType = orbitType;
            this.regularOrbit = regularOrbit;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public SolarOrbit(string name, SolarOrbit other)
        {
            this.name = name;
            parent = other.parent;
            orbit = other.orbit;
            bodyMath = other.bodyMath;
            orbitType = other.orbitType;
            regularOrbit = other.regularOrbit;
        }

        public string LogString
        {
            get
            {
                String result = String.Empty;
                result += bodyMath
                          + "(" + (parent == null ? "null" : parent.Name) + ")"
                          + ", type = " + orbitType;
                return result;
            }
        }

        public Vector3D GetRealParentPosition(double jd)
        {
            // A root body with no parent is treated as sitting at the origin.
            if (parent == null) return Vector3D.zero;

            return parent.OrbitByJD(jd).orbit.GetRealPositionFromCache(jd);
        }

        public bool IsInside(double JD)
        {
            // The interval is half-open: a date equal to startJD is inside and a date equal to
            // finishJD is outside. The defaults cover every finite date.
            return startJD <= JD && JD < finishJD;
        }

        /// <summary>
        /// Rotation quaternion to be set into liveBody.rotation
        /// </summary>
        public QuaternionD? GetSelfRotation(double JD)
        {
            QuaternionD? result = null;
            // Returns null when the model has no rotation, so callers must check HasValue.
            if (bodyMath.HasRotation())
            {
                QuaternionD ort = bodyMath.GetEquatorOrientation(JD);
                QuaternionD spin = bodyMath.GetSpin(JD);
                // Applies the equator orientation and then the spin, inverts the product by
                // conjugation, and converts it with Rh2Lh2.
                result = QuaternionD.Rh2Lh2(QuaternionD.Conjugate(spin * ort));
            }
            return result;
        }
    }
}
