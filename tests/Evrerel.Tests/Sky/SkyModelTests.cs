/*
 * Checks the Sky scene's model against fixed reference values. Each test opens the sky at a Julian
 * day through the fixture's OpenSky, reads objects by tag with Find, and compares their altitude,
 * azimuth, RA/Dec, drawn direction or magnitude within a tolerance. The first test then sets
 * StarWalkTimeManager's JD and runs a frame before reading positions again, so the time must be
 * set before the frame runs. The last test checks the registry's counts and that unknown tags and
 * ids answer null.
 */
using System;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// The sky of the Sky scene for the player's place, against Moshier's ephemeris program
    /// (aa 5.6, DE404 accuracy) for Greenwich, 2023 February 25, 0h UT: J2000 astrometric RA/Dec,
    /// and altitude/azimuth less aa's refraction; planet magnitudes against Meeus' Example 41.a.
    /// </summary>
    public class SkyModelTests : SkyFixture
    {
        /// <summary>
        /// Julian days start at noon, so the .5 puts this at 0h UT.
        /// </summary>
        const double Feb25 = 2460000.5;

        static void AssertHorizontal(string tag, double altitude, double azimuth, double tolerance)
        {
            var obj = Find(tag);
            AssertAngle(altitude, obj.GetAltitude(JD, SkyCore.navigator), tolerance, tag + " altitude");
            // An azimuth error spans less sky the higher an object stands, so the tolerance widens
            // by 1/cos(altitude): 0.1 at altitude 60 allows 0.2 in azimuth.
            AssertAngle(azimuth, obj.GetAzimuth(JD, SkyCore.navigator), tolerance / Math.Cos(altitude * MathEx.deg2rad), tag + " azimuth");
        }

        [Fact]
        public void ObjectsStandWhereTheEphemerisHasThemForThePlayersPlaceAndTime()
        {
            OpenSky(Feb25);

            AssertHorizontal("Sun", -47.709, 355.182, 0.1);
            AssertHorizontal("Moon", -6.072, 301.301, 0.5);
            // Only objects above the horizon have an amount taken off; the Sun, Moon and Jupiter
            // stand below it and are compared unchanged.
            AssertHorizontal("Mars", 26.633 - 0.032, 277.948, 0.1);
            AssertHorizontal("Jupiter", -27.270, 318.766, 0.1);
            AssertHorizontal("hip32349", 7.754 - 0.113, 230.548, 0.1);   // Sirius
            AssertHorizontal("hip27989", 20.964 - 0.042, 255.016, 0.1);  // Betelgeuse
            AssertHorizontal("M31", 8.228 - 0.107, 333.281, 0.1);

            var observer = SkyCore.navigator.Position();
            var mars = Find("Mars");
            // GetRa gives hours, and both sides are scaled by 15 to degrees: 5h03m28.625s is
            // 5.05795 h, or about 75.869 degrees.
            AssertAngle(Hours(5, 3, 28.625) * 15, mars.GetRa(observer) * 15, 0.1, "Mars RA");
            AssertAngle(25 + 15 / 60.0 + 58.11 / 3600, mars.GetDec(observer), 0.1, "Mars Dec");
            var saturn = Find("Saturn");
            AssertAngle(Hours(22, 4, 8.069) * 15, saturn.GetRa(observer) * 15, 0.1, "Saturn RA");
            AssertAngle(-(13 + 12 / 60.0 + 36.37 / 3600), saturn.GetDec(observer), 0.1, "Saturn Dec");

            // The direction the scene draws an object in is the one its RA/Dec give.
            AssertAngle(0, Vector3D.Angle(mars.direction, SkyUtils.RaDecToWorld((float)mars.GetRa(observer), (float)mars.GetDec(observer))) * MathEx.rad2deg, 1e-3, "Mars direction");
            var orion = (Constellation)Find("Orion");
            Assert.Contains(ObjectsDB.GetStarsPairs(orion).vertices, s => s.HIP == 27989);
            AssertAngle(0, Vector3D.Angle(orion.direction, SkyUtils.RaDecToWorld(orion.ra, orion.dec)) * MathEx.rad2deg, 1e-3, "Orion direction");

            // Jupiter's moons stand about it as Meeus' Example 44.a has them (1992 December 16),
            // within the light time that example allows for.
            StarWalkTimeManager.Instance.JD = 2448972.5;
            // One frame makes the objects' positions follow the new JD before they are read.
            Player.Program.RunUntil(null, 1);
            var jupiter = Find("Jupiter");
            // Separations are counted in units of radiusAngle, so each moon's angle from Jupiter
            // over it must fall within 0.6 of the listed value; Io's 3.446 accepts 2.846 to 4.046.
            double radiusAngle = 71492 * 0.0001569612305760477 / jupiter.position.magnitude;
            foreach (var (moon, separation) in new[] { ("Io", 3.446), ("Europa", 7.444), ("Ganymede", 1.401), ("Callisto", 7.165) })
                Assert.InRange(Vector3D.Angle(Find(moon).position, jupiter.position) / radiusAngle, separation - 0.6, separation + 0.6);
        }

        [Fact]
        public void PlanetMagnitudesFollowTheVisualFormulaOfMeeus41a()
        {
            // Venus on 1992 December 20, 0h TD: -3.8 (r 0.724604, Delta 0.910947, i 72.96).
            OpenSky(2448976.5);
            var venus = Find("Venus");
            // The Sun is passed as the lighting body, and its own magnitude goes through the same
            // call.
            Assert.InRange(venus.GetMagnitude(Objects.sun, JD, SkyCore.navigator), -3.8 - 0.3, -3.8 + 0.3);
            Assert.InRange(Objects.sun.GetMagnitude(Objects.sun, JD, SkyCore.navigator), -26.74 - 0.3, -26.74 + 0.3);
        }

        [Fact]
        public void RegistryHoldsTheShippedCatalogueAndAnswersUnknownsWithNothing()
        {
            OpenSky();
            var objects = Objects.Instance;
            Assert.Equal(88, objects.constellations.Count);
            Assert.Equal(110, objects.deepSpaceObjects.Count);
            Assert.True(objects.SolarObjectByTag("Io").IsMoon && !objects.SolarObjectByTag("Pluto").IsMoon);
            // The Moon's parent at this JD must be the very object that backs the Earth.
            Assert.Same(Objects.earth.baseObject, Objects.moon.baseObject.Parent(JD));
            Assert.Null(objects.SkyObjectByTag("NoSuchObject"));
            Assert.Null(objects.StarById(-1));
            Assert.Null(ObjectsDB.GetStarObject(100000));
            // Both lookups must reach the same star for id 0.
            Assert.Equal(objects.StarById(0).HIP, ObjectsDB.GetStarObject(0).HIP);
        }
    }
}
