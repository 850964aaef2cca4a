/*
 * Drives the Sky Tonight list against the fixture's server. Each test builds a fresh list with
 * OpenSkyTonight, runs the player with RunUntil until a condition holds or the step limit runs
 * out, and reads what the list shows through Shown. The first test spoils the cached event types
 * so that they are fetched again. The second opens the list three times: the second request must
 * carry an If-None-Match tag, and the third runs after the server is stopped. The third test
 * serves a calendar that is a JSON object rather than a list.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class SkyTonightTests : Sky.SkyFixture
    {
        // The Sky Tonight view under the scene's UI root, its list asked for the day's events.
        SkyTonightVList OpenSkyTonight()
        {
            OpenSky();
            var view = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Interface/SkyTonight/SkyTonightView"));
            // The view is parented to the UI root first, and then its list is moved out of the
            // view to the UI root itself.
            view.transform.parent = SkyCore.interfaceScript.transform;
            var list = view.GetComponentInChildren<SkyTonightVList>();
            // The view itself lives in the news view (SkyTonightViewTests); here its list alone is
            // laid out by the UI root.
            list.transform.parent = SkyCore.interfaceScript.transform;
            list.SubscribeAndRequest();
            return list;
        }

        static string[] Shown(SkyTonightVList list)
        {
            // Gives one "title imageId" string per picture, in child order, which the exact-order
            // assertion below depends on.
            return list.GetComponentsInChildren<SkyTonightPicture>().Select(p => p.GetComponentInChildren<SpriteText>().Text + " " + p.ImageId).ToArray();
        }

        [Fact]
        public void SkyTonightListsTheDaysEventsWithTheirObjectsAndPictures()
        {
            // A broken cached list of event types is read anew from the server.
            var cached = (string)typeof(SkyTonightProvider).GetField("EventTypesFilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The directory may not exist yet. An empty object replaces the cached event types,
            // and the matching .etag file is deleted with it.
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "{}");
            File.Delete(cached + ".etag");
            var list = OpenSkyTonight();
            CalendarEvent chosen = null;
            list.OnEventPictureClicked += e => chosen = e;
            // chosen is set here with no tap, so the list raises OnEventPictureClicked by itself
            // for its first event, Jupiter.
            Assert.True(Player.Program.RunUntil(() => list.IsReady && chosen != null && Shown(list).Length == 5, 300));

            // The event of an object the sky model does not hold is left out.
            Assert.Equal(new[] {
                "Jupiter medium_2_stplanetjupiter", "Full Moon medium_2_stfullmoon", "Orion medium_2_stconstellationorion",
                "Orionids at their peak medium_2_stmeteorshower1", "Saturn medium_2_stplanetsaturn" }, Shown(list));
            Assert.Equal("Jupiter", chosen.PublicTitle);
            Assert.Same(SkyCore.objects.SkyObjectByTag("Jupiter"), chosen.Objects.Single());

            var fullMoon = list.GetComponentsInChildren<SkyTonightPicture>()[1];
            // The test waits until the full-moon image has loaded at 320 x 180 before clicking it;
            // the click position is not used by the assertions.
            Assert.True(Player.Program.RunUntil(() => fullMoon.ImageSize == new Vector2(320, 180), 300));
            fullMoon.OnClick(Vector2.zero);
            Assert.Equal(CalendarEvent.EventType.CalendarEventFullMoon, chosen.Type);
            Assert.StartsWith("The Moon is opposite the Sun", chosen.Description);
        }

        [Fact]
        public void EventsComeFromTheCachedCalendarWhenItHasNotChangedOrTheServerIsDown()
        {
            var list = OpenSkyTonight();
            Assert.True(Player.Program.RunUntil(() => list.IsReady, 300));

            list = OpenSkyTonight();
            Assert.True(Player.Program.RunUntil(() => list.IsReady, 300));
            // Finds the last calendar request in the server's request log.
            var asked = JsonDocument.Parse(Admin("GET", "/_test/log")).RootElement.GetProperty("requests").EnumerateArray()
                .Last(r => r.GetProperty("path").GetString().EndsWith("events.txt"));
            // A string value shows that the second open sent the tag of the calendar it had
            // cached.
            Assert.Equal(JsonValueKind.String, asked.GetProperty("if_none_match").ValueKind);

            // With the server stopped, the third list can become ready only from the cached
            // calendar.
            Server.Stop();
            list = OpenSkyTonight();
            Assert.True(Player.Program.RunUntil(() => list.IsReady, 300));
        }

        [Fact]
        public void ACalendarThatIsNotAListShowsNoEvents()
        {
            Admin("PUT", "/_test/file/cdn.example/calendars/StarWalk2/v2/events.txt", "{\"events\": []}");
            var list = OpenSkyTonight();
            // A null condition never holds, so the player runs all 60 steps and the result is
            // ignored.
            Player.Program.RunUntil(null, 60);

            Assert.False(list.IsReady);
            Assert.Empty(Shown(list));
        }
    }
}
