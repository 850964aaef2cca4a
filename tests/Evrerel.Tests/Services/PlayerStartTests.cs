/*
 * Starts the full player as a returning user and checks four paths. The news badge counts the
 * items added on the server since the last start. A server alert's store link gets a referrer. The
 * settings switches silence click sounds and music. The Current Location row takes a fix that
 * changed after the start. Every start goes through StartPlayer, which clears the tutorial flags,
 * the menu builder singleton and SkyCore.interfaceScript. Server state is set through Admin calls
 * before a start, and EngineLoop.Quit ends the previous run between starts.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.LocationService;
using Evrerel.Service.NewsFeed;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    /// <summary>
    /// From the player's start, for a user who has seen the tutorial: the
    /// news badge, a server alert's store link, the sound switches, the device's fix.
    /// </summary>
    public class PlayerStartTests : ServicesFixture
    {
        /// <summary>
        /// Returns the interface of a fresh start: Launch waits, with a limit of 600, until
        /// SkyCore.interfaceScript is set, and then Run(30) runs on past that point.
        /// </summary>
        static InterfaceScript StartPlayer()
        {
            // Both tutorial flags at zero keep the tutorial screen from lying over the menu, and
            // Save writes them before the launch reads them.
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            PlayerPrefs.SetInt("ShowTutorialCustom", 0);
            PlayerPrefs.Save();
            // The menu builder keeps its prefab copies for the whole process; the start's reset destroys them.
            typeof(MenuBuilder).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Cleared so that the launch condition only sees the interface the new start creates,
            // not one left from an earlier test.
            SkyCore.interfaceScript = null;
            Player.Program.Launch(() => SkyCore.interfaceScript != null, 600);
            Run(30);
            return SkyCore.interfaceScript;
        }

        [Fact]
        public void ANewItemOnTheServerRaisesTheMenusNewsBadge()
        {
            Tap(StartPlayer().GetChild<Button>("MenuButton"));
            // The first start must load the three existing items, so that the second start counts
            // only the item added after it.
            Assert.True(Player.Program.RunUntil(() => NewsFeedProvider.Instance.Items.Length == 3, 300));
            EngineLoop.Quit();

            // Adds a fourth news document straight into the test server's database between the two
            // starts.
            Admin("PUT", "/_test/doc/couchdb.game-host.example/evrerel-gallery-v2/medium_2_news4",
                "{\"type\": \"medium\", \"folders\": [\"news\"], \"data\": {\"timestamp\": \"2026-12-01T18:00:00Z\", \"apps\": \"skymap\", \"name\": \"Mars is close\"}, \"_attachments\": {\"320x180\": {\"content_type\": \"image/png\"}}}");
            Tap(StartPlayer().GetChild<Button>("MenuButton"));
            var badge = Row("News").Right;
            Assert.True(Player.Program.RunUntil(() => badge.gameObject.activeSelf, 300));
            // Three items were seen and four are on the server, so the badge shows the difference,
            // 1.
            Assert.Equal("1", ((SpriteText)badge).Text);
        }

        [Fact]
        public void AServerAlertForAnotherAppOpensItsStorePageWithTheMessagesReferrer()
        {
            // The active-message document for this app's identifier lists message-moon, and the
            // message is set to appear after launch_1 with an OK action pointing to another app's
            // store page.
            Admin("PUT", "/_test/doc/couchdb.example/evrerel-notifications/active-message-" + AppIdentifier.ApplicationIdentifier, "{\"current_ids\": [\"message-moon\"]}");
            Admin("PUT", "/_test/doc/couchdb.example/evrerel-notifications/message-moon",
                "{\"title\": \"Moon Phase\", \"text\": \"Try it.\", \"appear_after\": [\"launch_1\"], \"ok_button\": {\"title\": \"Get\", \"action\": \"https://play.google.com/store/apps/details?id=com.evrerel.moonphase\"}, \"cancel_button\": {\"title\": \"Later\"}}");
            StartPlayer();
            // The first start only downloads the message, which its action file in the temporary
            // cache marks; the alert is shown at the following start.
            Assert.True(Player.Program.RunUntil(() => File.Exists(Path.Combine(Application.temporaryCachePath, "action-message-moon")), 300));
            EngineLoop.Quit();

            var alerts = StartPlayer().AlertManager;
            Assert.True(alerts.IsAlertOpened);
            Assert.Equal("Moon Phase", alerts.OkCancel.Title);
            Tap(alerts.OkCancel.buttonOk);
            // The web store link becomes the market scheme with a referrer whose utm_source is
            // this app's identifier and whose utm_campaign is sn- plus the message id,
            // percent-encoded.
            Assert.Equal("market://details?id=com.evrerel.moonphase&referrer=utm_source%3D" + AppIdentifier.ApplicationIdentifier + "%26utm_campaign%3Dsn-message-moon",
                EngineLoop.OpenedUrls.Single());
        }

        [Fact]
        public void TheSettingsSoundSwitchesSilenceTheSkyScene()
        {
            var ui = StartPlayer();
            var audio = Object.FindObjectOfType<Audio>();
            // The background source is private, so it is read by reflection to check that it plays
            // before the switches and stops after them.
            var music = (AudioSource)typeof(Audio).GetField("_backgroundSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            Assert.True(music.isPlaying);
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("Settings"));
            Tap(Row("Sounds").GetComponentInChildren<Switcher>());
            Tap(Row("Music").GetComponentInChildren<Switcher>());
            // _expSound is cleared and then a click is played; if the field stays null, the Sounds
            // switch kept the click sound from playing.
            var lastSound = typeof(Audio).GetField("_expSound", BindingFlags.NonPublic | BindingFlags.Instance);
            lastSound.SetValue(audio, null);
            ui.PlayClick();
            Assert.Null(lastSound.GetValue(audio));
            // The music is checked after Run(45), since it need not stop on the tap's own frame.
            Run(45);
            Assert.False(music.isPlaying);
        }

        [Fact]
        public void CurrentLocationTakesTheDevicesNewFix()
        {
            // Makes the engine ask for fine location, so the device fix is available to the
            // location settings.
            EngineSettings.Set("promptPermissions", "ACCESS_FINE_LOCATION");
            var ui = StartPlayer();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("Settings"));
            Tap(Row(ui.GetString("Location")));
            // The phone has moved to Tokyo since the start.
            InputSimulator.SetLocation(35.6831, 139.7331, 40, 10);
            // One run lets the new position reach the location service before the row is tapped.
            Run(1);
            Tap(Row("Current Location"));
            var observer = SkyCore.navigator.GetObserver();
            // A longitude above 100 tells the new fix apart from the position at start; the wait
            // has a limit of 60.
            Assert.True(Player.Program.RunUntil(() => observer.CurrentLocation.Longitude > 100, 60));
            Assert.Equal(35.6831, observer.CurrentLocation.Latitude, 3);
            // The GPS type confirms that the value came from the device fix.
            Assert.Equal(Location.Type.GPS, observer.CurrentLocation.type);
        }
    }
}
