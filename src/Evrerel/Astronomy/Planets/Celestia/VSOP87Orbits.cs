/*
 * Builds heliocentric positions from VSOP87 series tables, chosen by name in CreateVSOP87Orbit and
 * wrapped in a MixedOrbit. The planets use spherical L, B, R series, turned into Cartesian
 * coordinates. The Sun entry uses rectangular X, Y, Z series. Both classes evaluate each power of
 * time with SumSeries, weight it by that power, scale the sum and reorder the axes into the same
 * convention.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    public class VSOP87Orbits
    {
        public VSOP87Orbits()
        {
        }

        /// <summary>
        /// terms is a flat array of triples (a, b, c), each adding a·cos(b + c·t). Integer division
        /// drops any trailing one or two values that do not form a triple.
        /// </summary>
        private static double SumSeries(VSOPSeries series, double t)
        {
            if (series.terms.Length < 1)
            {
                return 0.0;
            }

            double sum = 0.0;
            double[] terms = series.terms;
            for (int i = 0; i < (terms.Length / 3); i++)
            {
                sum += terms[3 * i] * Math.Cos(terms[3 * i + 1] + terms[3 * i + 2] * t);
            }
            return sum;
        }

        /// <summary>
        /// Matches the name exactly; any other name, including one that differs only in case,
        /// returns null. Each orbit is passed a period and a bounding radius. Each MixedOrbit gets
        /// a date range built with YearToJD; the Sun's range ends later than the planets'.
        /// </summary>
        public static Orbit CreateVSOP87Orbit(string name)
        {
            if (name == "vsop87-mercury")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsMercury.mercury_L, VSOP87OrbitsMercury.mercury_B, VSOP87OrbitsMercury.mercury_R, 87.9521999999999962, 6E+7);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-venus")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsVenus.venus_L, VSOP87OrbitsVenus.venus_B, VSOP87OrbitsVenus.venus_R, 224.7018, 1E+8);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-earth")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsEarth.earth_L, VSOP87OrbitsEarth.earth_B, VSOP87OrbitsEarth.earth_R, 365.25, 1.6E+8);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-mars")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsMars.mars_L, VSOP87OrbitsMars.mars_B, VSOP87OrbitsMars.mars_R, 686.998725, 2.4E+8);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-jupiter")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsJupiter.jupiter_L, VSOP87OrbitsJupiter.jupiter_B, VSOP87OrbitsJupiter.jupiter_R, 4331.865, 8E+8);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-saturn")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsSaturn.saturn_L, VSOP87OrbitsSaturn.saturn_B, VSOP87OrbitsSaturn.saturn_R, 10759.424925, 1.5E+9);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-uranus")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsUranus.uranus_L, VSOP87OrbitsUranus.uranus_B, VSOP87OrbitsUranus.uranus_R, 30686.076975000004, 3E+9);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-neptune")
            {
                var oe = new VSOP87Orbits.VSOP87Orbit(VSOP87OrbitsNeptune.neptune_L, VSOP87OrbitsNeptune.neptune_B, VSOP87OrbitsNeptune.neptune_R, (60190.64325), 4.7E+9);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(4000), 1.989E+30);
            }
            else if (name == "vsop87-sun")
            {
                var oe = new VSOP87Orbits.VSOP87OrbitRect(VSOP87OrbitsSun.sun_X, VSOP87OrbitsSun.sun_Y, VSOP87OrbitsSun.sun_Z, (0.0), 2E+6);
                return new MixedOrbit(oe, AstroConstants.YearToJD(-4000), AstroConstants.YearToJD(6000), 1.989E+30);
            }

            return null;
        }

        private class VSOP87Orbit : CachingOrbit
        {
            private VSOPSeries[] vsL;

            private VSOPSeries[] vsB;

            private VSOPSeries[] vsR;

            private double period;

            private double boundingRadius;

            public VSOP87Orbit(VSOPSeries[] _vsL, VSOPSeries[] _vsB, VSOPSeries[] _vsR, double _period, double _boundingRadius)
            {
                this.vsL = _vsL;
                this.vsB = _vsB;
                this.vsR = _vsR;
                this.period = _period;
                this.boundingRadius = _boundingRadius;
            }

            public override double getPeriod()
            {
                return this.period;
            }

            public override double getBoundingRadius()
            {
                return this.boundingRadius;
            }

            /// <summary>
            /// t counts units of 365250 days from 2451545.0. Series i is multiplied by t to the
            /// power i, since tn starts at 1 and is multiplied by t after each series, so each
            /// coordinate is a polynomial in t.
            /// </summary>
            public override Vector3D computePosition(double jd)
            {
                double t = (jd - 2451545.0) / 365250.0;
                double L = 0.0;
                double B = 0.0;
                double R = 0.0;
                int index = 0;
                double tn = 1.0;
                for (index = 0; index < this.vsL.Length; ++index)
                {
                    L += VSOP87Orbits.SumSeries(this.vsL[index], t) * tn;
                    tn = t * tn;
                }
                tn = 1.0;
                for (index = 0; index < this.vsB.Length; ++index)
                {
                    B += VSOP87Orbits.SumSeries(this.vsB[index], t) * tn;
                    tn = t * tn;
                }
                tn = 1.0;
                for (index = 0; index < this.vsR.Length; ++index)
                {
                    R += VSOP87Orbits.SumSeries(this.vsR[index], t) * tn;
                    tn = t * tn;
                }
                R *= 149597870.7;
                // Shifting B by -π/2 and L by π means y = R·sin B, x = R·cos B·cos L and z =
                // -R·cos B·sin L. For example, B = 0 and L = 0 gives (R, 0, 0).
                B -= Math.PI / 2;
                L += Math.PI;
                return new Vector3D(Math.Cos(L) * Math.Sin(B) * R, Math.Cos(B) * R, -Math.Sin(L) * Math.Sin(B) * R);
            }
        }

        private class VSOP87OrbitRect : CachingOrbit
        {
            private VSOPSeries[] vsX;

            private VSOPSeries[] vsY;

            private VSOPSeries[] vsZ;

            private double period;

            private double boundingRadius;

            public VSOP87OrbitRect(VSOPSeries[] _vsX, VSOPSeries[] _vsY, VSOPSeries[] _vsZ, double _period, double _boundingRadius)
            {
                this.vsX = _vsX;
                this.vsY = _vsY;
                this.vsZ = _vsZ;
                this.period = _period;
                this.boundingRadius = _boundingRadius;
            }

            public override double getPeriod()
            {
                return this.period;
            }

            /// <summary>
            /// A zero period, as the Sun entry passes, reports the orbit as non-periodic.
            /// </summary>
            public override bool isPeriodic()
            {
                return this.period != 0.0;
            }

            public override double getBoundingRadius()
            {
                return this.boundingRadius;
            }

            /// <summary>
            /// Uses the same time scale and power weighting as VSOP87Orbit, applied to each
            /// rectangular coordinate.
            /// </summary>
            public override Vector3D computePosition(double jd)
            {
                double t = (jd - 2451545.0) / 365250.0;
                Vector3D r = Vector3D.zero;
                int termsUsed = 0;
                double tn = 1.0;
                for (termsUsed = 0; termsUsed < this.vsX.Length; ++termsUsed)
                {
                    r.x += VSOP87Orbits.SumSeries(this.vsX[termsUsed], t) * tn;
                    tn = t * tn;
                }
                tn = 1.0;
                for (termsUsed = 0; termsUsed < this.vsY.Length; ++termsUsed)
                {
                    r.y += VSOP87Orbits.SumSeries(this.vsY[termsUsed], t) * tn;
                    tn = t * tn;
                }
                tn = 1.0;
                for (termsUsed = 0; termsUsed < this.vsZ.Length; ++termsUsed)
                {
                    r.z += VSOP87Orbits.SumSeries(this.vsZ[termsUsed], t) * tn;
                    tn = t * tn;
                }
                r *= 149597870.7;
                // Series Z goes to y and negated Y goes to z, the same axis order the spherical
                // variant produces.
                return new Vector3D(r.x, r.z, -r.y);
            }
        }
    }
}
