using System;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Info
{
    /// <summary>
    /// The figures of an object's info (its InfoFigureData kind from Resources, filled for the
    /// date and place in the chosen units), and the info screen that the info button opens; the Sky Live panels' day of rise and set, and the
    /// Moon's phase at its transit, against the almanac; a body's orbit and its missions.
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
        public void TheInfoButtonOpensAPlanetsInfoWhileTheCameraFliesToItAndClosingFliesBack()
        {
            // The bodies' surface views are loaded anew in this test's engine.
            typeof(SurfaceLoader).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            OpenSky(Feb25 + 0.5);
            var mars = Find("Mars");
            var ui = SkyCore.interfaceScript;
            // The first start's tutorial is closed; the selected planet's name comes on the button.
            ui.CloseAllPanelsAndPerformAction(() => { });
            SkyCore.selection.SelectedObject = mars;
            var button = ui.GetComponentsInChildren<DynamicButton>().First(b => b.name == "InfoButton");
            Assert.True(Player.Program.RunUntil(() => button.alpha == 1 && button.Caption.Text == "Mars", 120));
            var navigator = SkyCore.navigator.Position();
            double distance = Vector3D.Distance(navigator, mars.position);
            float fov = SkyCore.skyViewer.UniversalFieldOfView;

            button.OnButtonClick(button);
            Assert.True(Player.Program.RunUntil(() => InfoState.isInfoMode, 120));
            var view = ui.GetComponentInChildren<InfoView>();
            Assert.True(view.IsOpened);
            Assert.Equal(mars, InfoState.skyObject);
            Assert.InRange(Vector3D.Distance(SkyCore.skyViewer.Position, mars.position), 0, distance / 1000);
            Assert.Equal("Mars", view.transform.Find("NavigationBar/InfoTitle").GetComponent<SpriteText>().Text);
            // The open section (the object itself) sets the body's surfaces.
            var body = SkyCore.solar.gameObjects.First(b => b.solarObject == mars);
            Assert.Equal("ObjectMode", body.SurfaceMode);

            // The general info from the string table, then the figures of its kind for the date.
            var menu = view.transform.Find("MenuPanel/MenuScrollView");
            Func<string, Button> section = name => menu.Find(name).GetComponent<Button>();
            section("MenuGenInfo").OnButtonClick(section("MenuGenInfo"));
            Player.Program.RunUntil(null, 30);
            var main = view.transform.Find("PanelSlider/MainView");
            Assert.Equal(Localization.Localize("info_Mars", "info"), main.Find("TextList/ContentTextItem").GetComponent<SpriteText>().Text);
            section("MenuFigures").OnButtonClick(section("MenuFigures"));
            Player.Program.RunUntil(null, 30);
            var rows = main.Find("TableList").GetComponentsInChildren<TableRow>()
                .ToDictionary(r => r.transform.Find("LeftPart/Left").GetComponent<SpriteText>().Text, r => r.transform.Find("RightPart/Right").GetComponent<SpriteText>().Text);
            var figures = Figures(mars);
            Assert.Equal(figures.Keys.Length, rows.Count);
            Assert.Equal(Value(figures, "RA"), rows["Right ascension"]);
            Assert.Equal(Value(figures, "RISE"), rows["Rise"]);
            Assert.Equal("Mars - " + Localization.Localize("InfoAccordionWidget1"), view.transform.Find("NavigationBar/InfoTitle").GetComponent<SpriteText>().Text);

            // Back closes the screen and the camera flies back to the observer and the view it had.
            var back = view.transform.Find("NavigationBar/BackButton").GetComponent<Button>();
            back.OnButtonClick(back);
            Assert.True(Player.Program.RunUntil(() => !view.IsOpened && InfoState.skyObject == null, 120));
            Assert.False(InfoState.isInfoMode);
            Assert.Equal(string.Empty, body.SurfaceMode);
            Assert.InRange(Vector3D.Distance(SkyCore.skyViewer.Position, SkyCore.navigator.Position()), 0, distance / 1000);
            Assert.Equal(fov, SkyCore.skyViewer.UniversalFieldOfView, 3);
            Assert.Equal(mars, SkyCore.selection.SelectedObject);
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

        [Fact]
        public void ASelectedBodysOrbitIsSampledAlongItsPeriodAndItsMissionsAreListed()
        {
            OpenSky(Feb25);
            var mars = (SolarObject)Find("Mars");
            var viewer = SkyCore.skyViewer;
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

        // The altitude chart as the Sky Tonight view shows it: from 3 hours before jd to 36 hours after.
        static PlotControl Plot(SkyObject obj, double jd)
        {
            var plot = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Interface/Plot/Plot"))).GetComponent<PlotControl>();
            plot.Layout();
            plot.Apply(obj, jd - 0.125, jd + 1.5);
            return plot;
        }

        static string[][] Tags(PlotControl plot)
        {
            return plot.transform.Find("Tags").Cast<Transform>().Where(t => t.gameObject.activeSelf)
                .Select(t => t.GetComponentsInChildren<Evrerel.Interface.SpriteText>().Select(x => x.Text).ToArray()).ToArray();
        }

        [Fact]
        public void TheChartSamplesTheAltitudeOverTheNightAndMarksRiseCulminationAndSet()
        {
            OpenSky(Feb25);
            var mars = Find("Mars");
            double evening = Feb25 + 0.75;
            var plot = Plot(mars, evening);
            // A hundred steps of the window, both ends included.
            Assert.Equal(4 * 101, plot.transform.Find("Line").GetComponent<MeshFilter>().mesh.vertexCount);
            var tags = Tags(plot);
            var nav = SkyCore.navigator;
            double set = mars.GetTodaySetTime(Feb25 + 1, nav);
            double rise = mars.GetTodayRiseTime(Feb25 + 1, nav);
            Assert.Contains(tags, t => t[0] == "SET" && t[1] == FormatUtils.FormatTime(set));
            Assert.Contains(tags, t => t[0] == "RISE" && t[1] == FormatUtils.FormatTime(rise));
            var transit = mars.GetCulminationTime(nav, rise, mars.GetTodaySetTime(Feb25 + 2, nav));
            Assert.Contains(tags, t => t[0] == "CULMINATION" && t[1] == FormatUtils.FormatTime(transit));
            // Nights are shaded between sunset and sunrise.
            Assert.Contains(plot.transform.Find("NightZones").Cast<Transform>(), t => t.gameObject.activeSelf);
        }

        [Fact]
        public void AStarThatNeverSetsIsMarkedOnlyAtItsCulminationsAndAReversedWindowIsRefused()
        {
            OpenSky(Feb25);
            var dubhe = Find("hip54061");
            var tags = Tags(Plot(dubhe, Feb25 + 0.75));
            Assert.NotEmpty(tags);
            Assert.All(tags, t => Assert.Equal("CULMINATION", t[0]));
            var plot = Plot(dubhe, Feb25);
            Assert.ThrowsAny<Exception>(() => plot.Apply(dubhe, Feb25 + 1, Feb25));
        }

        [Fact]
        public void AConstellationsStarGraphGivesTheInfoItsStarsWhereTheyStand()
        {
            OpenSky(Feb25);
            // The scene's constellations, as "Sky/Constellations" carries them.
            var holder = GameObject.Find("Sky/Constellations");
            var script = holder.GetComponent<ConstellationsScript>() ?? holder.AddComponent<ConstellationsScript>();
            Player.Program.RunUntil(null, 2);
            var orion = (Constellation)Find("Orion");
            var graph = script.ConstellationStarGraph(orion);
            Assert.NotNull(graph);
            var tags = graph.GetStars().Select(x => x.tag).ToList();
            Assert.Contains("hip27989", tags);   // Betelgeuse
            Assert.Contains("hip24436", tags);   // Rigel
            var betelgeuse = graph.GetStars().First(x => x.tag == "hip27989");
            Assert.True(graph.Contains(betelgeuse));
            // Each star keeps its own direction in the figure; only its depth is the figure's.
            Assert.InRange(Vector3D.Angle(graph.GetStarPos(betelgeuse), betelgeuse.direction) * MathEx.rad2deg, 0, 0.01);
            Assert.InRange(Vector3D.Angle(graph.rotationCenter, orion.direction) * MathEx.rad2deg, 0, 15);
        }
    }
}
