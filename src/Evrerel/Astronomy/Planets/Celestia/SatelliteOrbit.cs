using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// Precessing ellipse of a moon from JPL's mean elements, referred to the moon's Laplace plane.
    /// Distances in km, angles in degrees, mean motion in degrees per day. The node is counted
    /// from the ascending node of the Laplace plane on the J2000 equator, whose pole has the given
    /// right ascension and declination. Apsis and node turn once per their period (years; negative
    /// when the angle decreases, 0 when fixed) while the mean longitude keeps the mean motion.
    /// Positions are planet-centred on the J2000 equator, pole on +y, as LunarOrbit.
    /// </summary>
    class SatelliteOrbit : CachingOrbit
    {
        private double semiMajorAxis;
        private double eccentricity;
        private double argOfPeriapsis;
        private double meanAnomaly;
        private double inclination;
        private double ascendingNode;
        private double meanMotion;
        private double epoch;
        private double apsisRate;
        private double nodeRate;
        private double anomalyRate;
        private double librationAmplitude;
        private double librationPhase;
        private double librationRate;
        private double scale = 1.0;
        private QuaternionD laplacePlane;

        public SatelliteOrbit(double semiMajorAxis, double eccentricity, double argOfPeriapsis, double meanAnomaly,
                              double inclination, double ascendingNode, double meanMotion, double epoch,
                              double apsisPeriod, double nodePeriod, double poleRA, double poleDec)
        {
            this.semiMajorAxis = semiMajorAxis;
            this.eccentricity = eccentricity;
            this.argOfPeriapsis = argOfPeriapsis;
            this.meanAnomaly = meanAnomaly;
            this.inclination = inclination;
            this.ascendingNode = ascendingNode;
            this.meanMotion = meanMotion;
            this.epoch = epoch;
            apsisRate = apsisPeriod != 0.0 ? 360.0 / (apsisPeriod * 365.25) : 0.0;
            nodeRate = nodePeriod != 0.0 ? 360.0 / (nodePeriod * 365.25) : 0.0;
            // The mean longitude runs at the mean motion; on a retrograde orbit the node counts
            // against the motion.
            double nodeSign = inclination < 90.0 ? 1.0 : -1.0;
            anomalyRate = meanMotion - apsisRate - nodeSign * nodeRate;
            laplacePlane = QuaternionD.YRotation((poleRA + 90.0) * MathEx.deg2rad)
                           * QuaternionD.XRotation((90.0 - poleDec) * MathEx.deg2rad);
        }

        /// <summary>
        /// Adds amplitude·sin(phase + rate·T) degrees to the mean anomaly, T in Julian centuries
        /// from J2000: the resonant libration the IAU carries in the moon's prime meridian.
        /// </summary>
        public SatelliteOrbit WithLibration(double amplitude, double phase, double ratePerCentury)
        {
            librationAmplitude = amplitude;
            librationPhase = phase;
            librationRate = ratePerCentury;
            return this;
        }

        /// <summary>
        /// Multiplies every position: a barycentric orbit is the relative one times
        /// 1 / (1 + q) for the moon and -q / (1 + q) for the planet, q the mass ratio.
        /// </summary>
        public SatelliteOrbit WithScale(double scale)
        {
            this.scale = scale;
            return this;
        }

        public override Vector3D computePosition(double jd)
        {
            double dt = jd - epoch;
            double M = meanAnomaly + anomalyRate * dt;
            if (librationAmplitude != 0.0)
                M += librationAmplitude * Math.Sin((librationPhase + librationRate * (jd - 2451545.0) / 36525.0) * MathEx.deg2rad);
            M = MathEx.Remainder(M, 360.0) * MathEx.deg2rad;

            double e = eccentricity;
            double E = EllipticalOrbit.KeplerElliptic(M, e);
            double x = semiMajorAxis * (Math.Cos(E) - e);
            double y = semiMajorAxis * Math.Sqrt(1.0 - e * e) * Math.Sin(E);

            double w = MathEx.Remainder(argOfPeriapsis + apsisRate * dt, 360.0) * MathEx.deg2rad;
            double node = MathEx.Remainder(ascendingNode + nodeRate * dt, 360.0) * MathEx.deg2rad;
            QuaternionD q = laplacePlane * QuaternionD.YRotation(node)
                            * QuaternionD.XRotation(inclination * MathEx.deg2rad) * QuaternionD.YRotation(w);
            return q * new Vector3D(x * scale, 0.0, -y * scale);
        }

        public override double getPeriod()
        {
            return 360.0 / meanMotion;
        }

        public override double getBoundingRadius()
        {
            return semiMajorAxis * (1.0 + eccentricity) * Math.Abs(scale);
        }
    }
}
