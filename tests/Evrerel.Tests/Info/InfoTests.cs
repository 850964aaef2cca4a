using System;
using System.Linq;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Info
{
    /// <summary>
    /// J7: the figures of an object's info (its InfoFigureData kind from Resources, filled for the
    /// date and place in the chosen units); J9: the Sky Live panels' day of rise and set, and the
    /// Moon's phase at its transit, against the almanac; J32: a body's orbit and its missions.
    /// </summary>
    public class InfoTests : Sky.SkyFixture
    {
        const double Minute = 1.0 / 1440;
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        // What InfoProvider.UpdateFigures does for the object.
        static InfoFigureData Figures(SkyObject obj, bool imperial = false, bool fahrenheit = false)
        {
            var info = (IInfoObject)obj;
            var data = Resources.Load("Data/Info/" + info.GetFiguresKind()) as InfoFigureData;
            Assert.NotNull(data);
            data.UpdateObjectData(info, SkyCore.navigator, imperial, fahrenheit);
            return data;
        }

        static string Value(InfoFigureData data, string key)
        {
            int i = Array.IndexOf(data.Keys, key);
            return i < 0 ? null : data.Values[i];
        }

        [Fact]
        public void APlanetAStarAndAConstellationShowTheFiguresOfTheirKindForTheDateAndPlace()
        {
            OpenSky(Feb25 + 0.5);
            var mars = Find("Mars");
            var figures = Figures(mars);
            Assert.Equal(new[] { "RA", "DEC", "ALT", "AZM", "RISE", "SET", "DISTANCE_FROM_EARTH", "DISTANCE_FROM_SUN", "VISUAL_MAGNITUDE",
                "APPARENT_DIAMETER", "RADIUS", "PERIOD", "TEMPERATURE", "MASS" }, figures.Keys);
            Assert.Equal(FormatUtils.FormatTime(mars.GetTodayRiseTime(JD, SkyCore.navigator)), Value(figures, "RISE"));
            Assert.Equal("-63 °C", Value(figures, "TEMPERATURE"));
            // Mars stood about 1.1 AU from the Earth, high in Taurus (RA 5h04m, Dec +25°).
            Assert.InRange(double.Parse(Value(figures, "DISTANCE_FROM_EARTH").Split(' ')[0]), 1.05, 1.15);
            Assert.StartsWith("5h", Value(figures, "RA"));
            Assert.StartsWith("+25°", Value(figures, "DEC"));

            var sirius = Figures(Find("hip32349"));
            Assert.StartsWith("6", Value(sirius, "RA"));
            Assert.Equal("-16° 42' 57.96\"", Value(sirius, "DEC"));
            Assert.Equal("Canis Major", Value(sirius, "CONSTELLATION"));
            Assert.Equal("A", Value(sirius, "SPECTRAL_CLASS"));

            var orion = Figures(Find("Orion"));
            Assert.Contains("CONSTELLATION_STAR_COUNT", orion.Keys);
            Assert.Equal(orion.Keys.Length, orion.Values.Length);
            Assert.True(orion.Values.All(v => !string.IsNullOrEmpty(v)));
        }

        [Fact]
        public void ImperialUnitsAndFahrenheitAskTheirOwnKeysAndMissingValuesAreLeftOut()
        {
            OpenSky(Feb25);
            var moon = Find("Moon");
            var km = double.Parse(Value(Figures(moon), "DISTANCE_FROM_EARTH").Split(' ')[0]);
            var mi = double.Parse(Value(Figures(moon, true), "DISTANCE_FROM_EARTH").Split(' ')[0]);
            Assert.InRange(km, 356000, 407000);
            Assert.InRange(mi / km, 0.62, 0.622);

            var mars = Find("Mars");
            var imperial = Figures(mars, true, true);
            Assert.Equal("-81 °F", Value(imperial, "TEMPERATURE"));
            Assert.Equal("1.41 × 10²⁴ lb", Value(imperial, "MASS"));
            // A kind's key that the object has no value for is dropped with its value.
            var jupiter = Figures(Find("Jupiter"));
            Assert.DoesNotContain("TEMPERATURE", jupiter.Keys);
            Assert.Equal(jupiter.Keys.Length, jupiter.Values.Length);
        }

        // The day's rows of a Sky Live panel, as the Skylive view makes it for the body.
        static InfoPanel Panel(string planet)
        {
            var go = new GameObject(planet + "Info");
            go.SetActive(false);
            var panel = go.AddComponent<InfoPanel>();
            panel.planetName = planet;
            go.SetActive(true);
            return panel;
        }

        static void AssertTime(double expected, string shown)
        {
            Assert.Contains(shown, new[] { -1, 0, 1 }.Select(m => FormatUtils.FormatTime(expected + m * Minute)));
        }

        [Fact]
        public void SkyLiveShowsTheDaysRiseSetAndDayLengthOfThePlanetsSunAndMoon()
        {
            OpenSky(Feb25);
            var panels = new[] { "Venus", "Mars", "Jupiter", "Saturn", "Sun", "Moon" }.ToDictionary(p => p, Panel);
            foreach (var panel in panels.Values)
                panel.UpdateInfo(Feb25);

            // Greenwich, 2023 February 25 (aa): the Sun rises 6h54m20s and sets 17h32m38s; the Moon
            // rises 8h56m50s.
            var sun = panels["Sun"];
            Assert.Equal(4, sun.infoValue.Length);
            AssertTime(Feb25 + (6 + 54 / 60.0 + 20 / 3600.0) / 24, sun.infoValue[0].Text);
            AssertTime(Feb25 + (17 + 32 / 60.0 + 38 / 3600.0) / 24, sun.infoValue[2].Text);
            Assert.Contains(sun.infoValue[1].Text, new[] { "10:37", "10:38", "10:39" });
            AssertTime(Feb25 + (8 + 56 / 60.0 + 50 / 3600.0) / 24, panels["Moon"].infoValue[0].Text);
            // Three rows for the others: rise, set, and the highest altitude of the passage.
            foreach (var planet in new[] { "Venus", "Mars", "Jupiter", "Saturn" })
            {
                var appearance = Find(planet).GetNextAppearance(SkyCore.navigator, Feb25, Feb25 + 1);
                Assert.Equal(FormatUtils.FormatTime(appearance.rise), panels[planet].infoValue[0].Text);
                Assert.Equal(FormatUtils.FormatTime(appearance.set), panels[planet].infoValue[1].Text);
                Assert.EndsWith("°", panels[planet].infoValue[2].Text);
            }
        }

        [Fact]
        public void InTheMidnightSunTheSunHasNoRiseNoSetAndNoDayLength()
        {
            // Tromsø on the 2024 June solstice: the Sun stays up all day.
            double june21 = 2460482.5;
            OpenSky(june21, 69.65, 18.96);
            var sun = Panel("Sun");
            sun.UpdateInfo(june21);
            Assert.Equal("-", sun.infoValue[0].Text);
            Assert.Equal("-", sun.infoValue[1].Text);
            Assert.Equal("-", sun.infoValue[2].Text);
        }

        [Fact]
        public void TheMoonsPhaseAtTransitFollowsTheAlmanac()
        {
            OpenSky(2460409.5);
            var moon = (SolarObject)Find("Moon");
            Func<double, double> phase = jd => moon.GetPhaseAngleAtTransitTime(Objects.sun, jd, SkyCore.navigator) * MathEx.rad2deg;
            // 2024: new Moon April 8, first quarter April 15, full Moon April 23, last quarter May 1.
            Assert.InRange(phase(2460409.5), 165, 195);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460409.5) * MathEx.deg2rad), 0, 0.03);
            Assert.InRange(phase(2460416.5), 75, 105);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460416.5) * MathEx.deg2rad), 0.4, 0.6);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460424.5) * MathEx.deg2rad), 0.97, 1);
            // Waning: past 180°, lit on the other side.
            Assert.InRange(phase(2460432.5), 255, 285);
        }

        [Fact]
        public void ASelectedBodysOrbitIsSampledAlongItsPeriodAndItsMissionsAreListed()
        {
            OpenSky(Feb25);
            var mars = (SolarObject)Find("Mars");
            var viewer = SkyCore.skyViewer;
            // The observer camera's far plane of the scene reaches past the planets' orbits.
            viewer.ObserverCamera.farClipPlane = 1e9f;
            TrajectoryManager.Instance.ShowTrajectory(mars.TrajectoryObject, viewer, mars.tag, 0.5, Color.white, Color.white);
            var trajectory = TrajectoryManager.Instance.GetTrajectory(mars.TrajectoryObject, viewer);
            Assert.NotNull(trajectory);
            var line = GameObject.Find("Sky/Trajectories/Trajectory Mars");
            Assert.NotNull(line);
            Assert.True(line.activeSelf);
            // Four vertices a point, for hundreds of points along the past and future tails.
            var mesh = line.GetComponent<MeshFilter>().mesh;
            Assert.True(mesh.vertexCount >= 4 * 100 && mesh.vertexCount % 4 == 0);
            Assert.Contains(mars.TrajectoryObject, TrajectoryManager.Instance.GetTrajectoryObjects(viewer));

            // The mission list of Mars lists its missions from the database, by name.
            Assert.NotEmpty(mars.Missions);
            var view = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Interface/Info/MissionView"))).GetComponent<MissionView>();
            var list = view.transform.Find("CommonList").GetComponent<MissionList>();
            view.Prepare(mars.Missions);
            Assert.Equal(mars.Missions.Count, list.ItemCount(0));
            var names = list.missionItems.Select(m => Localization.Localize("name_" + m, "name")).ToList();
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);
        }
    }
}
