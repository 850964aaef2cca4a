/*
 * Wraps one fixed SolarOrbit as a trajectory. The position comes from that orbit's position cache,
 * the focus is always the origin, and the period and size are capped at the Trajectory limits. The
 * reported parent is always Earth's base object, and assigning to it has no effect. The near and
 * far planes come from the viewer distance, padded by twice the trajectory size.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class OrbitTrajectoryObject : ITrajectoryObject
    {
        private SolarOrbit orbit;
        private double objectRadius;

        public OrbitTrajectoryObject(SolarOrbit orbit, double objectRadius)
        {
            this.orbit = orbit;
            this.objectRadius = objectRadius;
        }

        public SolarOrbit TrajectoryOrbit(double JD){ return orbit; }

        public Vector3D TrajectoryPosition(double JD, bool scaled = false) { return orbit.orbit.GetPositionFromCache(JD); }

        public Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled) { return Vector3D.zero; }

        /// <summary>
        /// The orbit's own period is used unless it exceeds Trajectory.MaxPeriod, which then takes
        /// over so that very long orbits stay bounded.
        /// </summary>
        public double TrajectoryPeriod(double JD) { return System.Math.Min(orbit.orbit.OrbitPeriod(JD), Trajectory.MaxPeriod); }

        public double TrajectorySize(double JD, bool scaled) { return System.Math.Min(orbit.orbit.OrbitSize(JD), Trajectory.MaxSize); }

        public double TrajectoryObjectSize(bool scaled) { return objectRadius; }

        public double TrajectoryTimeShift { get { return 0; } }

        /// <summary>
        /// The setter is empty, so a user-chosen parent never replaces Earth here.
        /// </summary>
        public BaseSolarObject TrajectoryParent { get { return Objects.earth.baseObject; } set {} }

        /// <summary>
        /// near is the distance projected through viewer.UniversalCos minus the padding, but never
        /// below viewer.Near. farmnear is the depth from near out to dist + space. Example: dist
        /// 1000, UniversalCos 1, space 100 and viewer.Near 1 give near 900 and farmnear 200.
        /// </summary>
        public static void GetLocalNearFar(Vector3D objectPos, IViewer viewer, double space, ref double near, ref double farmnear)
        {
            double dist = Vector3D.Distance(objectPos, viewer.Position);
            near = System.Math.Max(viewer.Near, dist * viewer.UniversalCos - space);
            farmnear = dist + space - near;
        }
        public void TrajectoryLocalNearFar(Vector3D objectPos, double JD, IViewer viewer, ref double near, ref double farmnear)
        {
            // The padding is twice the capped trajectory size, so the whole orbit fits between the
            // planes around the object.
            GetLocalNearFar(objectPos, viewer, 2 * this.TrajectorySize(JD, true), ref near, ref farmnear);
        }
    }
}
