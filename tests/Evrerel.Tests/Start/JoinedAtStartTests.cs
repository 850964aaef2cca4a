/*
 * Checks what the start ties together. The observer moves to the device's reported position by
 * itself. The spotter button makes the viewer follow the device's attitude. A launch link, an
 * opened push and a news item's link each select a sky object. Selected is null while
 * SkyCore.selection is null, so a launch can wait on it once the selection has been cleared.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Interface.NewsFeed;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.Service.NewsFeed;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Start
{
    /// <summary>
    /// The parts the start joins: the device's place, the star spotter and the links into the
    /// program (Sky Tonight in the news: Feeds/SkyTonightViewTests).
    /// </summary>
    public class JoinedAtStartTests : Interface.InterfaceFixture
    {
        static SkyObject Selected
        {
            get { return SkyCore.selection == null ? null : SkyCore.selection.SelectedObject; }
        }

        [Fact]
        public void TheObserverStandsAtTheDevicesFixWithoutATap()
        {
            // These engine settings give the device fix the test expects.
            EngineSettings.Set("latitude", "35.6812");
            EngineSettings.Set("longitude", "139.7671");
            // The observer is reset to a Default location, so the launch can wait for its type to
            // become GPS.
            SkyCore.navigator.GetObserver().CurrentLocation = new Location(0, 0, 0, Location.Type.Default);
            Player.Program.Launch(() => SkyCore.navigator.GetObserver().CurrentLocation.type == Location.Type.GPS, 600);

            var here = SkyCore.navigator.GetObserver().CurrentLocation;
            // Both coordinates are compared after rounding to four decimals, the precision of the
            // settings.
            Assert.Equal(new[] { 35.6812, 139.7671 }, new[] { System.Math.Round(here.Latitude, 4), System.Math.Round(here.Longitude, 4) });
        }

        [Fact]
        public void TheSpotterButtonMakesTheViewerFollowTheDevice()
        {
            StartSky();
            var viewer = SkyCore.skyViewer;
            var navigator = SkyCore.navigator;
            // Held upright, its back to the north.
            InputSimulator.SetAttitude(Quaternion.AngleAxis(90, Vector3.right));
            Tap(GameObject.Find("Interface/SpotterButton").GetComponent<Button>());

            Assert.True(SkyCore.spotterSwitcher.On);
            // With the spotter on, the viewer's forward and up match the navigator's for the
            // current JD within 0.01.
            Assert.True(Vector3D.Angle(navigator.Forward(navigator.JD), viewer.Forward) < 0.01);
            Assert.True(Vector3D.Angle(navigator.Up(), viewer.Up) < 0.01);

            // Turned a quarter clockwise: its back to the east.
            InputSimulator.SetAttitude(Quaternion.AngleAxis(-90, Vector3.forward) * Quaternion.AngleAxis(90, Vector3.right));
            Run(1);
            // After one run, the viewer faces the navigator's look rotation applied to right,
            // within 0.01.
            Assert.True(Vector3D.Angle(navigator.LookRotation() * Vector3D.right, viewer.Forward) < 0.01);
        }

        [Fact]
        public void ALaunchLinkAnOpenedPushAndANewsLinkToAnObjectSelectIt()
        {
            Versions.Init();
            // The launch intent carries an object link, and the launch waits, with a limit of 900,
            // until Selected is set.
            EngineSettings.Set("launchIntentData", "skymap://object?name=Saturn");
            // The first start's tutorial seen, so that no screen lies over the menu.
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            PlayerPrefs.SetInt("ShowTutorialCustom", 0);
            SkyCore.selection = null;
            Player.Program.Launch(() => Selected != null, 900);
            Assert.Equal("Saturn", Selected.tag);

            // An opened push whose url is an object link selects that object within five runs.
            Assert.True(OneSignal.SimulateNotificationOpened("Mars", "Tonight", new Dictionary<string, object> { { "url", "self://object?name=Mars" } }));
            Run(5);
            Assert.Equal("Mars", Selected.tag);

            // The news item's "Show Jupiter" closes the news.
            var ui = SkyCore.interfaceScript;
            Tap(ui.GetChild<Button>("MenuButton"));
            // The three news items must be loaded before the News row is opened.
            Assert.True(Player.Program.RunUntil(() => NewsFeedProvider.Instance.Items.Length == 3, 300));
            Tap(Row("News"));
            Tap(Row("Jupiter at its brightest"));
            var news = ui.GetComponentInChildren<NewsFeedViewSW>();
            Tap(news.GetComponentInChildren<NewsFeedDetailView>().GetChildRecursively<Button>("Link1"));
            // Link1 of the detail view must both select Jupiter and close the news view; the wait
            // has a limit of 60.
            Assert.True(Player.Program.RunUntil(() => Selected.tag == "Jupiter" && !news.IsOpened, 60));
        }
    }
}
