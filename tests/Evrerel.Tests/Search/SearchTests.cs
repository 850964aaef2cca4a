using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Search
{
    /// <summary>
    /// Through the player: the search screen that the search button opens, what typing in it
    /// finds, and what choosing a found object does.
    /// </summary>
    public class SearchTests : Sky.SkyFixture
    {
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        public SearchTests()
        {
            // The index is the process's; this test's sky is a new one.
            SearchIndex.Instance.Clear();
        }

        static void Tap(Control control)
        {
            InputSimulator.BeginTouch(0, control.position + new Vector2(Screen.width, Screen.height) / 2);
            Player.Program.RunUntil(null, 1);
            InputSimulator.EndTouch(0);
            Player.Program.RunUntil(null, 15);
        }

        static SearchView OpenSearch()
        {
            Tap(SkyCore.interfaceScript.GetChild<Button>("SearchButton"));
            return SkyCore.interfaceScript.GetComponentInChildren<SearchView>();
        }

        // Typed in the shown tab's search field.
        static void Type(string text)
        {
            EditTextPluginStandIn.Find("EditField").TypeText(text);
            Player.Program.RunUntil(null, 5);
        }

        // The shown row of the search screen with this text.
        static ListItem Row(string text)
        {
            return SkyCore.interfaceScript.GetComponentsInChildren<ListItem>().FirstOrDefault(row => row.GetChild<SpriteText>("Text").Text == text);
        }

        static SkyObject[] Found(SearchView view)
        {
            return view.SearchProvider.SearchResults.Items.Select(item => item.optionalParam as SkyObject).ToArray();
        }

        [Fact]
        public void TypedNamesAreFoundAndAFoundPlanetIsSelectedWithTheViewerTurnedToIt()
        {
            OpenSky(Feb25);
            var view = OpenSearch();
            Assert.True(view.IsOpened);
            // The first tab, the constellations, lists its objects.
            Assert.NotNull(Row("Antlia"));

            // Case and separators aside, as the index reads them.
            foreach (var query in new[] { "mars Mars", "orion Orion", "SIRIUS hip32349", "M-31 M31" })
            {
                Type(query.Split(' ')[0]);
                var obj = Find(query.Split(' ')[1]);
                Assert.Contains(obj, Found(view));
                Assert.NotNull(Row(obj.Title));
            }
            Type("");
            Assert.NotNull(Row("Antlia"));

            Type("mars");
            var mars = Find("Mars");
            Tap(Row("Mars"));
            Assert.Same(mars, SkyCore.selection.SelectedObject);
            Assert.True(Player.Program.RunUntil(() => view.IsClosed && !SkyCore.skyViewer.IsAnimating, 300));
            Assert.InRange(Vector3D.Angle(SkyCore.skyViewer.Forward, mars.GetDirection(SkyCore.skyViewer)) * MathEx.rad2deg, 0, 0.1);
        }

        [Fact]
        public void ALockedDeepSkyObjectOpensTheStoreInsteadOfBeingSelectedWhileTheMoonIsFree()
        {
            OpenSky(Feb25);
            var moon = Find("Moon");
            OpenSearch();
            Type("moon");
            Tap(Row(moon.Title));
            Assert.Same(moon, SkyCore.selection.SelectedObject);

            var view = OpenSearch();
            Type("m31");
            Tap(Row(Find("M31").Title));
            var store = SkyCore.interfaceScript.GetComponentInChildren<SWStoreView>();
            Assert.True(Player.Program.RunUntil(() => store.IsOpened, 100));
            Assert.Same(moon, SkyCore.selection.SelectedObject);
            Assert.True(view.IsOpened);
        }
    }
}
