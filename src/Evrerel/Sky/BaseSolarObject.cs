/*
 * Gives a solar-system body its place in a tree of parents, with one or more time-bounded
 * SolarOrbit entries that say which parent and orbit math apply at a Julian Date. Every query
 * first resolves the orbit for the date through OrbitByJD, which caches the last match in
 * currentOrbit. Positions and rotations are built recursively: each body adds its parent's result,
 * up to the body whose orbit has no parent. The orbit list must be non-empty before any date query
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class BaseSolarObject
    {
        /// <summary>
        /// Orbits in priority order: OrbitByJD takes the first entry whose range contains the date.
        /// </summary>
        public List<SolarOrbit> orbits;

        /// <summary>
        /// Cache of the last orbit found, checked before the list is scanned, so repeated queries
        /// in the same range skip the search.
        /// </summary>
        private SolarOrbit currentOrbit;

        /// <summary>
        /// Wraps the body math and parent in a single SolarOrbit, so this body has one orbit for
        /// all its dates.
        /// </summary>
        public BaseSolarObject(string name, IBodyMath body, BaseSolarObject parent, double radius) : this(name, radius)
        {
            orbits = new List<SolarOrbit> { new SolarOrbit(name, parent, body, false, 1.0) };
        }

        public BaseSolarObject(string name, SolarOrbit orbit, double radius) : this(name, radius)
        {
            orbits = new List<SolarOrbit> { orbit };
        }

        public BaseSolarObject(string name, List<SolarOrbit> orbits, double radius) : this(name, radius)
        {
            this.orbits = orbits;
        }

        protected BaseSolarObject(string name, double radius)
        {
            Name = name;
            // The radius is stored already multiplied by this fixed factor, so Radius is not in
            // the units passed in.
            Radius = radius * 0.0001569612305760477;
        }

        public string Name { get; private set; }
        public double Radius { get; private set; }

        public virtual double Period(double JD)
        {
            var orbit = OrbitByJD(JD);
            return orbit == null ? 0 : orbit.orbit.OrbitPeriod(JD);
        }

        public double SpinPeriod(double JD)
        {
            var orbit = OrbitByJD(JD);
            if (orbit == null) return 0;
            // A body with its own rotation reports that period; otherwise its spin is taken to
            // equal its orbital period.
            if (orbit.bodyMath.HasRotation()) return orbit.bodyMath.RotationPeriod;
            return orbit.orbit.OrbitPeriod(JD);
        }

        public double GlobalPeriod(double JD)
        {
            var orbit = OrbitByJD(JD);
            // Climbs the parent chain until the parent has no parent. For a chain C → B → A where
            // A has no parent, C asks B, and B returns its own Period, so C gets B's period.
            if (orbit == null || orbit.parent == null || orbit.parent.Parent(JD) == null) return Period(JD);
            return orbit.parent.GlobalPeriod(JD);
        }

        public string ParentName(double JD)
        {
            var orbit = OrbitByJD(JD);
            if (orbit != null && orbit.parent != null) return orbit.parent.Name;
            return null;
        }

        public BaseSolarObject Parent(double JD)
        {
            var orbit = OrbitByJD(JD);
            return orbit == null ? null : orbit.parent;
        }

        public IEnumerable<BaseSolarObject> AllParents
        {
            get { return orbits.Select(x => x.parent); }
        }

        public SolarOrbit OrbitByJD(double JD)
        {
            // The date is in the JD units that callers pass. Some callers convert to TBD first.
            if (currentOrbit != null && currentOrbit.IsInside(JD)) return currentOrbit;
            // If no orbit contains the date, the previous cached orbit is returned unchanged, or
            // null if none was ever found.
            foreach (var orbit in orbits)
            {
                if (orbit.IsInside(JD))
                {
                    currentOrbit = orbit;
                    break;
                }
            }
            return currentOrbit;
        }

        public virtual Vector3D GetEclipticPosition(double JD)
        {
            var orbit = OrbitByJD(JD);
            // The orbit is dereferenced without a null check, so a date outside every orbit's
            // range needs an orbit already cached.
            return orbit.orbit.GetPositionFromCache(JD);
        }

        public virtual double OrbitSize(double JD)
        {
            var orbit = OrbitByJD(JD);
            return orbit == null ? 0 : orbit.orbit.OrbitSize(JD);
        }

        public Vector3D GetHeliocentricEclipticPosition(double JD)
        {
            var position = GetEclipticPosition(JD);
            var orbit = OrbitByJD(JD);
            // Adds the parent's own heliocentric position recursively, so the result is the sum of
            // the offsets up to the root body.
            if (orbit != null && orbit.parent != null) position += orbit.parent.GetHeliocentricEclipticPosition(JD);
            return position;
        }

        public virtual QuaternionD GetLocalRotation(double JD)
        {
            // Orbits and body math are queried in TBD, converted from the JD given.
            var tbd = AstroDate.JDtoTBD(JD);
            var orbit = OrbitByJD(tbd);
            if (orbit != null)
            {
                if (orbit.bodyMath.HasRotation())
                {
                    var orientation = orbit.bodyMath.GetEquatorOrientation(tbd);
                    var spin = orbit.bodyMath.GetSpin(tbd);
                    // The body's equator orientation and its current spin are combined, inverted
                    // with the conjugate, and passed through Rh2Lh2.
                    return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(spin * orientation));
                }
                else
                {
                    var position = orbit.orbit.GetPositionFromCache(tbd);
                    // Samples the orbit a small step ahead: one thousandth of the period, with the
                    // period capped at Trajectory.MaxPeriod. With a period of 365 and a larger
                    // cap, the step is 0.365.
                    var previous = orbit.orbit.GetPositionFromCache(tbd + Math.Min(Trajectory.MaxPeriod,Period(tbd)) / 1000);
                    var dir = (previous - position).normalized;
                    var ptn = position.normalized;
                    // Removes the radial part of the motion direction, leaving a unit vector along
                    // the orbit and at right angles to the radius vector.
                    var localUp = (dir - Vector3D.Dot(dir, ptn) * ptn).normalized;
                    var rotation = QuaternionD.LookRotation(localUp, position.normalized);
                    return rotation;
                }
            }
            // Returned when no orbit is found for the date.
            return QuaternionD.identity;
        }

        public virtual QuaternionD GetRotationEquatorialToVsop(double JD)
        {
            var localRotation = GetLocalRotation(JD);
            var orbit = OrbitByJD(JD);
            if (orbit != null && orbit.parent != null)
                localRotation = orbit.parent.GetRotationEquatorialToVsop(JD) * localRotation;
            return localRotation;
        }

        public Vector3D GetPosition(double JD, Vector3D zeroPoint)
        {
            var tbd = AstroDate.JDtoTBD(JD);
            var position = GetHeliocentricEclipticPosition(tbd);
            // Converts to TBD before the heliocentric lookup, then expresses the result relative
            // to zeroPoint.
            return position - zeroPoint;
        }
    }
}
