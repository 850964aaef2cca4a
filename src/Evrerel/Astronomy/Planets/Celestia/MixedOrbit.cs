using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Uses the wrapped orbit between begin and end (JD). Outside that range the body goes on along
    /// the Keplerian orbit, about a central body of the given mass (kg), that has the wrapped
    /// orbit's position and velocity at the nearer end.
    /// </summary>
    public class MixedOrbit : CachingOrbit
    {
        /// <summary>
        /// Gravitational constant in km³/(kg·s²).
        /// </summary>
        const double G = 6.6743e-20;

        private Orbit primary;
        private double begin;
        private double end;
        private double gm;
        private EllipticalOrbit beforeBegin;
        private EllipticalOrbit afterEnd;

        public MixedOrbit(Orbit orbit, double begin, double end, double mass)
        {
            this.primary = orbit;
            this.begin = begin;
            this.end = end;
            this.gm = G * mass * 86400.0 * 86400.0;
        }

        public override Vector3D computePosition(double jd)
        {
            if (jd < begin)
                return BeforeBegin.positionAtTime(jd);
            if (jd > end)
                return AfterEnd.positionAtTime(jd);
            return primary.positionAtTime(jd);
        }

        public override Vector3D computeVelocity(double jd)
        {
            if (jd < begin)
                return BeforeBegin.velocityAtTime(jd);
            if (jd > end)
                return AfterEnd.velocityAtTime(jd);
            return primary.velocityAtTime(jd);
        }

        public override double getPeriod()
        {
            return primary.getPeriod();
        }

        public override double getBoundingRadius()
        {
            return primary.getBoundingRadius();
        }

        public override bool isPeriodic()
        {
            return primary.isPeriodic();
        }

        public override void getValidRange(ref double begin, ref double end)
        {
            primary.getValidRange(ref begin, ref end);
        }

        EllipticalOrbit BeforeBegin
        {
            get
            {
                if (beforeBegin == null)
                    beforeBegin = FromState(primary.positionAtTime(begin), primary.velocityAtTime(begin), begin, gm);
                return beforeBegin;
            }
        }

        EllipticalOrbit AfterEnd
        {
            get
            {
                if (afterEnd == null)
                    afterEnd = FromState(primary.positionAtTime(end), primary.velocityAtTime(end), end, gm);
                return afterEnd;
            }
        }

        /// <summary>
        /// The Keplerian orbit through position r (km) with velocity v (km/day) at jd, for a
        /// central body with the given GM (km³/day²). The frame has its pole on +y, as
        /// EllipticalOrbit expects.
        /// </summary>
        static EllipticalOrbit FromState(Vector3D r, Vector3D v, double jd, double gm)
        {
            double rMag = r.magnitude;
            double v2 = Vector3D.Dot(v, v);
            Vector3D h = Vector3D.Cross(r, v);
            double hMag = h.magnitude;
            Vector3D hDir = h / hMag;

            Vector3D eVec = ((v2 - gm / rMag) * r - Vector3D.Dot(r, v) * v) / gm;
            double e = eVec.magnitude;
            double q = hMag * hMag / gm / (1.0 + e);

            Vector3D pDir = e > 1e-12 ? eVec / e : r / rMag;

            double inclination = Math.Acos(MathEx.clamp(hDir.y, -1.0, 1.0));
            Vector3D node = Vector3D.Cross(Vector3D.up, hDir);
            if (node.magnitude < 1e-12)
                node = Vector3D.right;
            node = node.normalized;
            double ascendingNode = Math.Atan2(-node.z, node.x);
            double argOfPeriapsis = SignedAngle(node, pDir, hDir);
            double nu = SignedAngle(pDir, r / rMag, hDir);

            double meanAnomaly;
            double n;
            if (e < 1.0)
            {
                double a = q / (1.0 - e);
                double E = 2.0 * Math.Atan(Math.Sqrt((1.0 - e) / (1.0 + e)) * Math.Tan(0.5 * nu));
                meanAnomaly = E - e * Math.Sin(E);
                n = Math.Sqrt(gm / (a * a * a));
            }
            else if (e > 1.0)
            {
                double a = q / (e - 1.0);
                double H = 2.0 * Atanh(Math.Sqrt((e - 1.0) / (e + 1.0)) * Math.Tan(0.5 * nu));
                meanAnomaly = e * Math.Sinh(H) - H;
                n = Math.Sqrt(gm / (a * a * a));
            }
            else
            {
                double D = Math.Tan(0.5 * nu);
                meanAnomaly = D + D * D * D / 3.0;
                n = Math.Sqrt(gm / (2.0 * q * q * q));
            }

            return new EllipticalOrbit(q, e, inclination, ascendingNode, argOfPeriapsis, meanAnomaly, 2.0 * Math.PI / n, jd);
        }

        /// <summary>
        /// Angle from a to b about the axis, in (-π, π].
        /// </summary>
        static double SignedAngle(Vector3D a, Vector3D b, Vector3D axis)
        {
            return Math.Atan2(Vector3D.Dot(Vector3D.Cross(a, b), axis), Vector3D.Dot(a, b));
        }

        static double Atanh(double x)
        {
            return 0.5 * Math.Log((1.0 + x) / (1.0 - x));
        }
    }
}
