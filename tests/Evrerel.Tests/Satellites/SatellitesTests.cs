/*
 * Exercises the satellites code against a local server whose request log is read back as JSON. The
 * tests cover loading categories from the bundle, the cache and the server, ETag revalidation,
 * merging element sets by id, the time before an orbit's start, and paged name searches. Helpers
 * compute a sub-satellite point, locate cache files, filter the logged requests and pull satellite
 * names out of search items. Each test opens the sky or resets the object registry first, because
 * the satellites and categories are held in process-wide statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Satellites
{
    /// <summary>
    /// The satellites' categories from satellites.json, the cache and the server, their
    /// positions from two-line element sets, and the satellites search with "find more".
    /// </summary>
    public class SatellitesTests : Sky.SkyFixture
    {
        // Published element set, epoch 2019-12-09 16:38:29 UTC.
        const string IssLine1 = "1 25544U 98067A   19343.69339541  .00001764  00000-0  38792-4 0  9991";
        const string IssLine2 = "2 25544  51.6439 211.2001 0007417  17.6667  85.6398 15.50103472202482";
        const double IssEpoch = 2458827.19339541;
        // 2019-12-09 20:42:00 UTC.
        const double Evening = 2458827.3625;

        /// <summary>
        /// xUnit builds a new instance for each test, so the cached files folder is cleared before
        /// every one.
        /// </summary>
        public SatellitesTests()
        {
            // The files folder is read once a process: this test's own is read afresh.
            typeof(Utils).GetField("persistentDataPathAndroid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        }

        static void SubSatellitePoint(Satellite satellite, double jd, out double lon, out double lat)
        {
            var navigator = new Navigator();
            // The inverse of the planet's rotation at jd turns the position into planet-fixed
            // axes. Latitude is then asin(y/|p|), so y is taken as the polar axis; for example, y
            // = |p|/2 gives 30°.
            var p = QuaternionD.Inverse(navigator.PlanetLocalRotation(jd)) * satellite.GetPosition(jd, navigator.Center(jd));
            lon = satellite.GetLongitude(jd, navigator);
            lat = Math.Asin(p.y / p.magnitude) * MathEx.rad2deg;
        }

        string CachePath(string category)
        {
            // The category's ETag is stored beside this file with ".etag" appended.
            return Path.Combine(Utils.persistentDataPath, "satellites", category);
        }

        List<JsonElement> Requests(string pathEnd)
        {
            // Each logged request carries path, url, status and if_none_match, which the tests
            // below read.
            return JsonDocument.Parse(Admin("GET", "/_test/log")).RootElement.GetProperty("requests").EnumerateArray()
                .Where(r => r.GetProperty("path").GetString().EndsWith(pathEnd)).ToList();
        }

        static SatellitesScript Script
        {
            // Looked up on every access because each OpenSky loads a new scene with its own
            // script.
            get { return GameObject.Find("/Sky/Satellites").GetComponent<SatellitesScript>(); }
        }

        static IEnumerable<string> Names(IEnumerable<SearchItem> items)
        {
            // Only items whose parameter is a Satellite are kept, so the find-more and no-more
            // rows drop out.
            return items.Select(x => x.optionalParam).OfType<Satellite>().Select(x => x.name);
        }

        [Fact]
        public void TheMainCategoryComesFromTheBundleThenTheServerAndFindMoreAddsTheServersMatches()
        {
            OpenSky(Evening);
            // The bundled copy at once, then the server's document with one more station.
            Assert.True(Player.Program.RunUntil(() => Script.satellitesOnScreen.Count == 3, 3000));
            Assert.Equal(new[] { "ISS (ZARYA)", "HST", "CSS (TIANHE)" }, Script.satellitesOnScreen.Select(x => x.name));
            // Exactly one request shows the first start asks the server once and asks no more.
            Assert.Single(Requests("/-/categories/Main_v4/satellites"));
            Assert.Contains("CSS (TIANHE)", File.ReadAllText(CachePath("Main_v4")));
            Assert.True(File.Exists(CachePath("Main_v4") + ".etag"));
            // Each one has its view in the sky, named by its NORAD number.
            foreach (var id in new[] { 25544, 20580, 48274 })
                Assert.Same(Objects.Instance.satellites[id], Script.transform.Find(id.ToString()).GetComponent<SatelliteGameObject>().satellite);

            var search = new StarWalkSearchProvider { SatellitesScript = Script };
            // The provider must hold exactly one satellites tab, or Single throws.
            var tab = Enumerable.Range(0, search.NumTabs).Select(search.GetTab).OfType<SatellitesSearchTab>().Single();
            Assert.Contains("ISS (ZARYA)", Names(tab.Items));
            search.SearchResults.SearchText = "iss";
            Assert.Contains("ISS (ZARYA)", Names(search.SearchResults.Items));
            search.SearchResults.SearchText = "swi";
            // "swi" matches nothing loaded, so the find-more row is offered instead.
            Assert.DoesNotContain("SWIFT", Names(search.SearchResults.Items));
            Assert.Contains(search.SearchResults.FindMoreItem, search.SearchResults.Items);
            search.SearchResults.FindMore();
            Assert.True(Player.Program.RunUntil(() => Names(search.SearchResults.Items).Contains("SWIFT"), 3000));
            // After the server's answer, the results hold only the server's match.
            Assert.Equal(new[] { "SWIFT" }, Names(search.SearchResults.Items));
            // The typed text is sent uppercased inside quotes; %22 is the URL encoding of the
            // double quote.
            Assert.Contains("start_key=%22SWI%22", Requests("/-/search").Single().GetProperty("url").GetString());
            Assert.True(Objects.Instance.satellites.ContainsKey(28485));
            // The next page holds nothing new.
            search.SearchResults.FindMore();
            // The second page adds nothing and ends with the no-more row, after exactly two search
            // requests.
            Assert.True(Player.Program.RunUntil(() => search.SearchResults.Items.Contains(search.SearchResults.NoMoreItem), 3000));
            Assert.Equal(2, Requests("/-/search").Count);
        }

        [Fact]
        public void AStaleCacheAsksWithItsETagAndIsReadAgainOnlyWhenTheServerHasANewerDocument()
        {
            // A first start offline keeps the bundled copy, and the next start asks the server.
            Server.Stop();
            OpenSky(Evening);
            // With the server stopped, only the bundled two satellites appear.
            Assert.True(Player.Program.RunUntil(() => Script.satellitesOnScreen.Count == 2, 3000));
            Player.Program.RunUntil(null, 20);
            // Port 0 lets the server take any free port, and the player's hosts are pointed at it.
            Player.Program.PointHostsAt(Server.Start(0, EvrerelServer.LocalServer.FindDefaultDataDir()));
            OpenSky(Evening);
            Assert.True(Player.Program.RunUntil(() => Script.satellitesOnScreen.Count == 3, 3000));
            var refreshed = new List<bool>();
            // Records each refresh result for Main_v4 only.
            SatellitesCollection.EventCategoryResultHandler count = (name, result) => { if (name == "Main_v4") refreshed.Add(result); };
            SatellitesCollection.RefreshNeeded += count;
            try
            {
                // A cache of two days is fresh: no request.
                File.SetLastWriteTimeUtc(CachePath("Main_v4"), DateTime.UtcNow.AddDays(-2.5));
                OpenSky(Evening);
                Player.Program.RunUntil(null, 20);
                Assert.Single(Requests("/-/categories/Main_v4/satellites"));

                // An older one asks with its ETag; the same document answers 304 and the cache
                // is not read again.
                var old = DateTime.UtcNow.AddDays(-3.5);
                File.SetLastWriteTimeUtc(CachePath("Main_v4"), old);
                refreshed.Clear();
                OpenSky(Evening);
                Assert.True(Player.Program.RunUntil(() => Requests("/-/categories/Main_v4/satellites").Count == 2, 3000));
                Player.Program.RunUntil(null, 200);
                var asked = Requests("/-/categories/Main_v4/satellites")[1];
                // The stored ETag is sent back as If-None-Match.
                Assert.Equal(File.ReadAllText(CachePath("Main_v4") + ".etag"), asked.GetProperty("if_none_match").GetString());
                Assert.Equal(304, asked.GetProperty("status").GetInt32());
                // A 304 still raises RefreshNeeded once, with true.
                Assert.Equal(new[] { true }, refreshed);
                // The 304 leaves the cache's write time unchanged, within a second.
                Assert.Equal(old, File.GetLastWriteTimeUtc(CachePath("Main_v4")), TimeSpan.FromSeconds(1));

                // A changed document is kept and read again.
                Admin("PUT", "/_test/doc/satellites.couchdb.game-host.example/satellites/sat-28485",
                    "{\"name\": \"SWIFT\", \"norad_id\": 28485, \"categories\": [\"Main_v4\"], \"tle1\": \"1 28485U 04047A   20010.76403232 +.00000826 +00000-0 +25992-4 0  9999\", \"tle2\": \"2 28485 020.5579 055.7027 0010957 208.9479 151.0347 15.04516653829549\"}");
                refreshed.Clear();
                OpenSky(Evening);
                Assert.True(Player.Program.RunUntil(() => Script.satellitesOnScreen.Count == 4, 3000));
                Assert.Equal(200, Requests("/-/categories/Main_v4/satellites")[2].GetProperty("status").GetInt32());
                Assert.Equal(new[] { true, true }, refreshed);
                Assert.Contains("SWIFT", File.ReadAllText(CachePath("Main_v4")));
            }
            finally
            {
                // The event is static, so the handler is removed even when an assertion fails.
                SatellitesCollection.RefreshNeeded -= count;
            }
        }

        [Fact]
        public void ElementSetsAreKeyedByNoradNumberANewerSetReplacesTheOrbitAndABrokenSetIsLeftOut()
        {
            Objects.Reset();
            // No cache yet: the bundled copy is read.
            SatellitesCollection.LoadCategory("Stations", false);
            var iss = Objects.Instance.satellites[25544];
            Assert.Equal(new[] { 25544, 48274 }, SatellitesCollection.FindCategory("Stations").satellites.Select(x => x.id));
            var center = new Navigator().Center(Evening);
            var before = iss.GetPosition(Evening, center);

            // The ISS renamed and half an orbit on (mean anomaly 85.6398 + 180), a set cut short, a
            // row with no document, and HST.
            string Row(string name, string tle1, string tle2)
            {
                // Builds one row of a cached document in the shape the loader reads: a doc holding
                // name, tle1 and tle2.
                return "{\"doc\": {\"name\": \"" + name + "\", \"tle1\": \"" + tle1 + "\", \"tle2\": \"" + tle2 + "\"}}";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(CachePath("Science")));
            // Of the four rows, only the ISS and HST should survive: the INTEGRAL set is too short
            // and the id-only row has no doc.
            File.WriteAllText(CachePath("Science"), "{\"rows\": [" + string.Join(", ",
                Row("ISS", IssLine1, IssLine2.Replace(" 85.6398 ", "265.6398 ")),
                Row("INTEGRAL", "1 27540U 02048A   20007.25125384", "2 27540  51.8988 127.5680 8897013 285.8757   2.8911  0.37604578 17780"),
                "{\"id\": \"sat-0\"}",
                Row("HST", "1 20580U 90037B   19342.88042116  .00000361  00000-0  11007-4 0  9996", "2 20580  28.4682 146.6676 0002639 185.9222 322.7238 15.09309432427086")) + "]}");
            var refreshed = new List<bool>();
            SatellitesCollection.EventCategoryResultHandler count = (name, result) => { if (name == "Science") refreshed.Add(result); };
            SatellitesCollection.RefreshNeeded += count;
            SatellitesCollection.LoadCategory("Science", false);
            SatellitesCollection.RefreshNeeded -= count;

            // A single true shows the cached Science file was read.
            Assert.Equal(new[] { true }, refreshed);
            var science = SatellitesCollection.FindCategory("Science");
            Assert.Equal(new[] { 25544, 20580 }, science.satellites.Select(x => x.id));
            // One object in both categories, with the newer name and orbit.
            Assert.Same(iss, science.satellites[0]);
            Assert.Equal(new[] { "Stations", "Science" }, iss.categories.Select(x => x.name));
            Assert.Equal("ISS", iss.name);
            // Half an orbit on puts the station near the opposite point, so its new position lies
            // within 20% of the radius of minus the old one.
            Assert.True(Vector3D.Distance(before, -iss.GetPosition(Evening, center)) < 0.2 * before.magnitude);
            Assert.False(Objects.Instance.satellites.ContainsKey(27540));
            // Three satellites are registered: the ISS, the other station 48274 and HST.
            Assert.Equal(3, Objects.Instance.map[SkyObjectType.Satellite].Count);
        }

        [Fact]
        public void MoreThanAYearBeforeItsEpochASatelliteIsHeldWhereItsTimeBeginsAndNotShown()
        {
            OpenSky(IssEpoch - 400);
            Assert.True(Player.Program.RunUntil(() => Script.satellitesOnScreen.Count == 3, 3000));
            var iss = Objects.Instance.satellites[25544];
            var bodyMath = iss.baseObject.orbits[0].bodyMath;
            Assert.False(iss.IsValidTime);
            // Equal positions 500 and 400 days before the epoch, but a different one at 300 days,
            // show that the orbit is held still before some start between those times.
            Assert.Equal(bodyMath.GetPosition(IssEpoch - 500), bodyMath.GetPosition(IssEpoch - 400));
            Assert.NotEqual(bodyMath.GetPosition(IssEpoch - 300), bodyMath.GetPosition(IssEpoch - 400));
            // In the middle of the view it stays hidden.
            SkyCore.skyViewer.SetObserverCamera(iss, 0, null);
            // Tracking centres the ISS in the view, so its hidden game object is due to the time
            // check and not to being off screen.
            Assert.True(Player.Program.RunUntil(() => SkyCore.skyViewer.TrackedObject == iss, 600));
            Player.Program.RunUntil(null, 3);
            Assert.True(SkyCore.skyViewer.IsVisible(iss));
            var view = Script.transform.Find("25544").gameObject;
            Assert.False(view.activeSelf);

            // Setting the time manager's date moves the satellite into its valid time, and its
            // view turns on within 60 frames.
            StarWalkTimeManager.Instance.JD = IssEpoch - 300;
            Assert.True(iss.IsValidTime);
            Assert.True(Player.Program.RunUntil(() => view.activeSelf, 60));
        }

        [Fact]
        public void TheSearchPagesBy25UntilAShortPageAndANameNothingStartsWithEndsItAtOnce()
        {
            Dispatcher.Instance.Ensure();
            // Creates 26 satellites, 90000 to 90025, each reusing the ISS element set with only
            // its id changed.
            for (int i = 0; i < 26; i++)
            {
                string id = (90000 + i).ToString();
                Admin("PUT", "/_test/doc/satellites.couchdb.game-host.example/satellites/sat-" + id,
                    "{\"name\": \"TEST SAT " + id + "\", \"tle1\": \"" + IssLine1.Replace("25544", id) + "\", \"tle2\": \"" + IssLine2.Replace("25544", id) + "\"}");
            }
            ICollection<Satellite> page = null;
            bool done = false;
            // Each call clears done, queues a search on the dispatcher and waits up to 600 frames
            // for the callback to hand back a page.
            Func<string, ICollection<Satellite>> FindMore = text =>
            {
                done = false;
                Dispatcher.Add(SatellitesCollection.FindMore(text, found => { page = found; done = true; }));
                Assert.True(Player.Program.RunUntil(() => done, 600));
                return page;
            };

            // Cancelling first starts a fresh search from the first page.
            SatellitesCollection.CancelSearch();
            Assert.Equal(Enumerable.Range(90000, 25), FindMore("test").Select(x => x.id));
            Assert.False(SatellitesCollection.IsSearchEnded());
            // The second page returns only one item, a short page, which ends the search.
            Assert.Equal(new[] { 90025 }, FindMore("test").Select(x => x.id));
            Assert.True(SatellitesCollection.IsSearchEnded());
            var urls = Requests("/-/search").Select(x => x.GetProperty("url").GetString()).ToList();
            // skip goes up by the page size of 25 on each page.
            Assert.EndsWith("&limit=25&skip=0", urls[0]);
            Assert.EndsWith("&limit=25&skip=25", urls[1]);

            // A second ask while a page is on its way asks nothing, so no page is skipped.
            SatellitesCollection.CancelSearch();
            Dispatcher.Add(SatellitesCollection.FindMore("test", null));
            // The second ask comes while the first is still running and sends no request, so after
            // the first page has come back the next call returns 90025.
            Dispatcher.Add(SatellitesCollection.FindMore("test", null));
            Assert.True(Player.Program.RunUntil(() => !SatellitesCollection.IsSearching(), 600));
            Player.Program.RunUntil(null, 30);
            Assert.Equal(new[] { 90025 }, FindMore("test").Select(x => x.id));

            // The reply to a search given up meanwhile is dropped.
            bool stale = false;
            SatellitesCollection.CancelSearch();
            // This search is cancelled before its reply arrives, so its callback must never run.
            Dispatcher.Add(SatellitesCollection.FindMore("test", found => stale = true));
            SatellitesCollection.CancelSearch();
            // No name starts with "zzz", so the first page comes back empty and the search ends at
            // once.
            Assert.Empty(FindMore("zzz"));
            Player.Program.RunUntil(null, 30);
            Assert.False(stale);
            Assert.True(SatellitesCollection.IsSearchEnded());
            Assert.False(SatellitesCollection.IsSearching());
        }

        [Fact]
        public void IssStandsOverItsPublishedPoint()
        {
            Objects.Reset();
            Assert.NotNull(Objects.Instance);
            var iss = new Satellite(Satellite.GetNoradID(IssLine2), "ISS (ZARYA)", IssLine1, IssLine2);
            double lon, lat;
            // 2019-12-09 20:42:00 UTC: SGP4 gives (-6088.92, -936.13, -2866.44) km, 25.0° S 159.9° E.
            SubSatellitePoint(iss, 2458827.3625, out lon, out lat);
            Console.WriteLine(lon + " " + lat);
            // Latitude and longitude must each fall within 1.5° of the expected sub-satellite
            // point.
            Assert.InRange(lat, -25.0 - 1.5, -25.0 + 1.5);
            Assert.InRange(lon, 159.9 - 1.5, 159.9 + 1.5);
        }
    }
}
