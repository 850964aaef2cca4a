/*
 * Describes a solar object's orbit path for trajectory rendering, relative to a parent. That
 * parent defaults to the object's parent at the current time and can be overridden with a user-set
 * one. Positions move between frames through heliocentric positions whenever the object's own
 * parent differs from the trajectory parent. The focus places that parent in the viewer's frame.
 * Period and size come from a reference object found by walking up the parent chain, and both the
 * reference object and the period are cached for the last JD.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SolarTrajectoryObject : ITrajectoryObject
    {

        public SolarTrajectoryObject(SolarObject solar)
        {
            this.solar = solar;
        }

        public SolarObject solar { get; private set; }

        public SolarOrbit TrajectoryOrbit(double JD) { return solar.baseObject.OrbitByJD(JD); }

        public Vector3D TrajectoryPosition(double JD, bool scaled = false)
        {
            // This position is relative to the object's own parent at JD.
            Vector3D vec = solar.baseObject.GetEclipticPosition(JD);
            // Translate planets orbit to parent's frame if they have orbits from different reference planes

            BaseSolarObject reference = solar.baseObject.Parent(JD);
            BaseSolarObject parent = this.TrajectoryParent;

            // When the frames differ, the position is rebased: add the reference parent's
            // heliocentric position, then subtract the trajectory parent's. Example: for a body
            // around the Moon drawn relative to Earth, vec + Moon(helio) - Earth(helio) gives its
            // position relative to Earth.
            if (reference != parent)
            {
                if (reference != null)
                {
                    vec += reference.GetHeliocentricEclipticPosition(JD);
                }
                if (parent != null)
                {
                    vec -= parent.GetHeliocentricEclipticPosition(JD);
                }
            }

            return vec;
        }

        public Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled)
        {
            Vector3D zero = viewer.ZeroPoint;
            // This one is necessary to "translate" object position from heliocentric to local viewer reference frame
            Vector3D vec = -zero;

            BaseSolarObject parent = this.TrajectoryParent;

            if (parent != null)
            {
                vec += parent.GetHeliocentricEclipticPosition(JD);
            }
            return vec;
        }
        
        private BaseSolarObject lastBSOValue;
        private double lastBSOJD;
        private BaseSolarObject userParent;

        private BaseSolarObject ReferenceObject(double JD)
        {
            // Ordinary bodies without a user parent, and all satellites, use themselves as the
            // reference. Only missions, or bodies with a user parent, walk the chain.
            if(solar.type != SkyObjectType.Mission && solar.type != SkyObjectType.Satellite && this.userParent == null)
                return solar.baseObject;
            if (solar.type == SkyObjectType.Satellite)
                return solar.baseObject;

            if (JD == this.lastBSOJD) return this.lastBSOValue;

            BaseSolarObject referenceObj = solar.baseObject;
            BaseSolarObject parentObj;
            // The walk climbs parents until it reaches none, the trajectory parent or the Sun.
            // Example: for mission → Moon → Earth with Earth as the trajectory parent, it stops at
            // the Moon.
            while ((parentObj = referenceObj.Parent(JD)) != null && parentObj != this.TrajectoryParent && parentObj != Objects.sun.baseObject)
            {
                referenceObj = parentObj;
            }

            this.lastBSOJD = JD;
            this.lastBSOValue = referenceObj;
            return lastBSOValue;
        }

        private double lastPeriodValue;
        private double lastPeriodJD;

        public double TrajectoryPeriod(double JD)
        {
            // A body with a single orbit and no user parent uses that orbit directly, which
            // bypasses the cache.
            if (solar.baseObject.orbits.Count == 1 && this.userParent == null)
            {
                return System.Math.Min(solar.baseObject.orbits[0].orbit.OrbitPeriod(JD), Trajectory.MaxPeriod);
            }

            if (JD == this.lastPeriodJD)
                return this.lastPeriodValue;

            var bso = ReferenceObject(JD);
            this.lastPeriodJD = JD;
            this.lastPeriodValue = System.Math.Min(bso.Period(JD), Trajectory.MaxPeriod);
            return this.lastPeriodValue;
        }

        public double TrajectorySize(double JD, bool scaled)
        {
            var bso = ReferenceObject(JD);
            // Size is not cached itself, but the ReferenceObject lookup inside it is.
            return System.Math.Min(bso.OrbitSize(JD), Trajectory.MaxSize);
        }

        public double TrajectoryObjectSize(bool scaled)
        {
            return solar.SurfaceRadiusAtMaximalZoom;
        }

        public virtual double TrajectoryTimeShift { get { return 0; } }

        public BaseSolarObject TrajectoryParent 
        { 
            get
            {
                // The default parent is taken at the current time, not at the JD passed to the
                // other methods.
                if (userParent == null) return solar.baseObject.Parent(TimeManager.Instance.JD);
                else return userParent;
            }
            set
            {
                userParent = value;
            }
        }

        public void TrajectoryLocalNearFar(Vector3D objectPos, double JD, IViewer viewer, ref double near, ref double farmnear)
        {
            // quite far away
            if (InfoState.infoFade < 0.5 || SkyCoreBase.ProjectionHighQuality || solar.type == SkyObjectType.Mission || solar.IsMoon || solar.tag == "Moon")
            {
                // In this case the solar object computes its own planes, using the flag set to
                // true.
                solar.GetLocalNearFar(JD, viewer, out near, out farmnear, true);
            }
            else
            {
                // quite close

                Vector3D focus = TrajectoryFocus(JD, viewer, false);
                double dist     = Vector3D.Distance(objectPos, viewer.Position);
                double focusD   = Vector3D.Distance(focus, viewer.Position);
                double size     = TrajectorySize(JD, false);
                // near is 1% of the distance, clamped to [viewer.Near, 50]; for example, dist 2000
                // gives 20. farmnear reaches past the focus by twice the orbit size, but never
                // beyond viewer.FarMNear.
                near = MathEx.clamp(dist * 0.01, viewer.Near, 50);
                farmnear = System.Math.Min(viewer.FarMNear, focusD + 2 * size - near);
            }
        }
    }
}
