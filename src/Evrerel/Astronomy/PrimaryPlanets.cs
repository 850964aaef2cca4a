/*
 * Builds the shared math objects for the Sun, Moon, major planets and Pluto when the class is
 * first used. Each object pairs an orbit with a rotation model and frame arguments. Most planets
 * take their orbit from VSOP87Orbits, while Pluto uses fixed elliptical elements.
 */
using UnityEngine;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	public static class PrimaryPlanets
	{
        /// <summary>
        /// Static initializers run in textual order, and most later entries pass sun as an
        /// argument, so sun must stay declared first or they receive null. With the ecliptic flag
        /// set, RA 0 and dec 90 make both pole rotations identity.
        /// </summary>
        public static IBodyMath sun = new BodyMath(new SunOrbit(), new SimpleRotationModel(0, 90, 25.05f, true), BodyMath.EclipticFrame, BodyMath.EclipticFrame);
		public static IBodyMath earth = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-earth"), new EarthRotationModel(), BodyMath.EclipticFrame, sun);
		/// <summary>
		/// The Moon is the only entry whose last two arguments are both equator frames rather than
		/// ending with sun.
		/// </summary>
		public static IBodyMath moon = new BodyMath(new LunarOrbit(), new IAULunarRotationModel(), BodyMath.EquatorFrame, BodyMath.EquatorFrame);
		public static IBodyMath mercury = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-mercury"), new SimpleRotationModel(281.01f, 61.45f, 58.646f), BodyMath.EclipticFrame, sun);
		/// <summary>
		/// The negative period makes GetRotation's fraction wrap the other way, so the spin runs in
		/// reverse.
		/// </summary>
		public static IBodyMath venus = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-venus"), new SimpleRotationModel(272.76f, 67.16f, 0-243.0185f), BodyMath.EclipticFrame, sun);
		public static IBodyMath mars = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-mars"), new IAUPrecessingRotationModel(317.68143, -0.1061, 52.8865, -0.0609, 176.630, 350.89198226), BodyMath.EquatorFrame, sun);
        /// <summary>
        /// Jupiter through Neptune use UniformRotationModel, each given 2451545 as its third
        /// argument.
        /// </summary>
        public static IBodyMath jupiter = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-jupiter"), new UniformRotationModel(0.41366470833333335, 334, 2451545, 2.22f, 337.800f), BodyMath.EclipticFrame, sun);
		public static IBodyMath saturn = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-saturn"), new UniformRotationModel(0.44400925916666667, 358.93f,  2451545, 28.052f, 169.528f), BodyMath.EclipticFrame, sun);
		public static IBodyMath uranus = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-uranus"), new UniformRotationModel(0.7183333333333333, 331.13f, 2451545, 97.722f, 167.647f), BodyMath.EclipticFrame, sun);
		public static IBodyMath neptune = new BodyMath(VSOP87Orbits.CreateVSOP87Orbit("vsop87-neptune"), new UniformRotationModel(0.67125, 228.66f, 2451545, 28.03f, 49.24f), BodyMath.EclipticFrame, sun);
		public static IBodyMath pluto = new BodyMath(new EllipticalOrbit(4.428386066315085E+09, 0.2501753599414292, 17.16199718711267, 110.287812906307, 113.3691987692342, 37.59868860482319, 90602.245003902538, 2457218.0, false), new SimpleRotationModel(300, 42.95f, 6.387206077575684), BodyMath.EclipticFrame, sun);
    }
}
