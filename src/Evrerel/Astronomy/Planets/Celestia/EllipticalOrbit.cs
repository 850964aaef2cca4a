using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Keplerian orbit given by its pericentre distance (km), eccentricity and angles in radians.
    /// The mean anomaly grows by 2π every period (days) from meanAnomalyAtEpoch at epoch (JD).
    /// Eccentricities of 1 and above give a parabola or a hyperbola; for those, period is
    /// 2π over the mean motion of Barker's equation (parabola) or of e·sinh H − H (hyperbola).
    /// Positions are in km in the frame of VSOP87Orbits: the reference plane is x, z and its
    /// pole is +y.
    /// Nothing is cached, so the public elements may be changed between calls.
    /// </summary>
    public class EllipticalOrbit : Orbit
    {
        public double pericenterDistance;
        public double eccentricity;
        public double inclination;
        public double ascendingNode;
        public double argOfPeriapsis;
        public double meanAnomalyAtEpoch;
        public double period;
        public double epoch;

        /// <summary>
        /// Turns the orbit plane into the reference frame: the node rotation after the
        /// inclination. RefreshPlaneRotation rebuilds it from inclination and ascendingNode.
        /// </summary>
        public QuaternionD orbitPlaneRotation;

        public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination,
                               double ascendingNode, double argOfPeriapsis, double meanAnomalyAtEpoch,
                               double period, double epoch)
            : this(pericenterDistance, eccentricity, inclination, ascendingNode, argOfPeriapsis,
                   meanAnomalyAtEpoch, period, epoch, true)
        {
        }

        /// <summary>
        /// With anglesInRadians false the four angles are read in degrees.
        /// </summary>
        public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination,
                               double ascendingNode, double argOfPeriapsis, double meanAnomalyAtEpoch,
                               double period, double epoch, bool anglesInRadians)
        {
            double k = anglesInRadians ? 1.0 : MathEx.deg2rad;
            this.pericenterDistance = pericenterDistance;
            this.eccentricity = eccentricity;
            this.inclination = inclination * k;
            this.ascendingNode = ascendingNode * k;
            this.argOfPeriapsis = argOfPeriapsis * k;
            this.meanAnomalyAtEpoch = meanAnomalyAtEpoch * k;
            this.period = period;
            this.epoch = epoch;
            RefreshPlaneRotation();
        }

        public EllipticalOrbit(EllipticalOrbit other)
        {
            pericenterDistance = other.pericenterDistance;
            eccentricity = other.eccentricity;
            inclination = other.inclination;
            ascendingNode = other.ascendingNode;
            argOfPeriapsis = other.argOfPeriapsis;
            meanAnomalyAtEpoch = other.meanAnomalyAtEpoch;
            period = other.period;
            epoch = other.epoch;
            orbitPlaneRotation = other.orbitPlaneRotation;
        }

        public void RefreshPlaneRotation()
        {
            orbitPlaneRotation = QuaternionD.YRotation(ascendingNode) * QuaternionD.XRotation(inclination);
        }

        double MeanMotion
        {
            get { return period != 0.0 ? 2.0 * Math.PI / period : 0.0; }
        }

        /// <summary>
        /// Position and velocity (km, km/day) in the orbit plane, with x towards the pericentre
        /// and y along the motion there.
        /// </summary>
        void PlaneState(double jd, out double x, out double y, out double vx, out double vy)
        {
            double e = eccentricity;
            double q = pericenterDistance;
            double n = MeanMotion;
            double M = meanAnomalyAtEpoch + n * (jd - epoch);

            if (e < 1.0)
            {
                double a = q / (1.0 - e);
                double b = a * Math.Sqrt((1.0 - e) * (1.0 + e));
                double E = KeplerElliptic(M, e);
                double cosE = Math.Cos(E);
                double sinE = Math.Sin(E);
                double dE = n / (1.0 - e * cosE);
                x = a * (cosE - e);
                y = b * sinE;
                vx = -a * sinE * dE;
                vy = b * cosE * dE;
            }
            else if (e > 1.0)
            {
                double a = q / (e - 1.0);
                double b = a * Math.Sqrt((e - 1.0) * (e + 1.0));
                double H = KeplerHyperbolic(M, e);
                double coshH = Math.Cosh(H);
                double sinhH = Math.Sinh(H);
                double dH = n / (e * coshH - 1.0);
                x = a * (e - coshH);
                y = b * sinhH;
                vx = -a * sinhH * dH;
                vy = b * coshH * dH;
            }
            else
            {
                double D = Barker(M);
                double dD = n / (1.0 + D * D);
                x = q * (1.0 - D * D);
                y = 2.0 * q * D;
                vx = -2.0 * q * D * dD;
                vy = 2.0 * q * dD;
            }
        }

        /// <summary>
        /// Plane coordinates to the reference frame: the plane's y axis is the frame's -z.
        /// </summary>
        Vector3D ToFrame(double x, double y)
        {
            QuaternionD q = orbitPlaneRotation * QuaternionD.YRotation(argOfPeriapsis);
            return q * new Vector3D(x, 0.0, -y);
        }

        public override Vector3D positionAtTime(double jd)
        {
            double x, y, vx, vy;
            PlaneState(jd, out x, out y, out vx, out vy);
            return ToFrame(x, y);
        }

        public override Vector3D velocityAtTime(double jd)
        {
            double x, y, vx, vy;
            PlaneState(jd, out x, out y, out vx, out vy);
            return ToFrame(vx, vy);
        }

        public override double getPeriod()
        {
            return period;
        }

        public override double getBoundingRadius()
        {
            if (eccentricity < 1.0)
                return pericenterDistance * (1.0 + eccentricity) / (1.0 - eccentricity);
            return double.PositiveInfinity;
        }

        public override bool isPeriodic()
        {
            return eccentricity < 1.0;
        }

        /// <summary>
        /// Solves E - e·sin E = M for 0 ≤ e &lt; 1. Newton steps from Danby's start, kept inside a
        /// bracket so that eccentricities close to 1 converge too.
        /// </summary>
        public static double KeplerElliptic(double M, double e)
        {
            if (M > Math.PI || M <= -Math.PI)
                M = MathEx.CircleRemainder(M);
            if (e == 0.0 || M == 0.0)
                return M;
            double sign = M < 0.0 ? -1.0 : 1.0;
            M = Math.Abs(M);

            double lo = 0.0;
            double hi = Math.PI;
            double E = e < 0.8 ? M + e * Math.Sin(M) : M + 0.85 * e;
            if (E > hi)
                E = hi;
            for (int i = 0; i < 60; i++)
            {
                double f = KeplerResidual(E, e) - M;
                if (f > 0.0)
                    hi = E;
                else
                    lo = E;
                double step = f / (1.0 - e * Math.Cos(E));
                double next = E - step;
                if (!(next > lo && next < hi))
                    next = 0.5 * (lo + hi);
                if (Math.Abs(next - E) <= 1e-15 * next)
                {
                    E = next;
                    break;
                }
                E = next;
            }
            return sign * E;
        }

        /// <summary>
        /// E - e·sin E, written as (1 - e)·E + e·(E - sin E) with a series for small E, which keeps
        /// its digits when e is close to 1.
        /// </summary>
        static double KeplerResidual(double E, double e)
        {
            double d;
            if (E < 0.1)
            {
                double E2 = E * E;
                d = E * E2 / 6.0 * (1.0 - E2 / 20.0 * (1.0 - E2 / 42.0 * (1.0 - E2 / 72.0)));
            }
            else
            {
                d = E - Math.Sin(E);
            }
            return (1.0 - e) * E + e * d;
        }

        /// <summary>
        /// Solves e·sinh H - H = M for e &gt; 1.
        /// </summary>
        public static double KeplerHyperbolic(double M, double e)
        {
            if (M == 0.0)
                return 0.0;
            double sign = M < 0.0 ? -1.0 : 1.0;
            M = Math.Abs(M);

            double H = Math.Log(2.0 * M / e + 1.8);
            if (M < 1.0 && e - 1.0 < 0.5)
                H = Math.Min(H, Math.Pow(6.0 * M / e, 1.0 / 3.0));
            double lo = 0.0;
            double hi = Math.Max(H, 1.0);
            while (e * Math.Sinh(hi) - hi < M)
                hi *= 2.0;
            for (int i = 0; i < 100; i++)
            {
                double f = e * Math.Sinh(H) - H - M;
                if (f > 0.0)
                    hi = H;
                else
                    lo = H;
                double next = H - f / (e * Math.Cosh(H) - 1.0);
                if (!(next > lo && next < hi))
                    next = 0.5 * (lo + hi);
                if (Math.Abs(next - H) <= 1e-15 * next)
                {
                    H = next;
                    break;
                }
                H = next;
            }
            return sign * H;
        }

        /// <summary>
        /// Solves Barker's equation D + D³/3 = M for D = tan(ν/2), in closed form.
        /// </summary>
        public static double Barker(double M)
        {
            double w = 1.5 * Math.Abs(M);
            double y = Math.Pow(w + Math.Sqrt(w * w + 1.0), 1.0 / 3.0);
            double D = y - 1.0 / y;
            return M < 0.0 ? -D : D;
        }
    }
}
