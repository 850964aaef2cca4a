using System;
using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Surfaces
{
    /// <summary>
    /// Through the player: Mars's info screen on the shipped planet mesh, then, once the
    /// planets upgrade is bought and its content installed from the server, its interior, atlas
    /// and missions sections.
    /// </summary>
    public class PlanetsUpgradeTests : Sky.SkyFixture
    {
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        static void Tap(Control control)
        {
            InputSimulator.BeginTouch(0, control.position + new Vector2(Screen.width, Screen.height) / 2);
            Player.Program.RunUntil(null, 1);
            InputSimulator.EndTouch(0);
            Player.Program.RunUntil(null, 15);
        }

        [Fact]
        public void BoughtPlanetsUpgradeOpensMarssInteriorAtlasAndMissionsOnTheInfoScreen()
        {
            OpenSky(Feb25 + 0.5);
            var ui = SkyCore.interfaceScript;
            ui.CloseAllPanelsAndPerformAction(() => { });
            var mars = Find("Mars");
            SkyCore.selection.SelectedObject = mars;
            var button = ui.GetComponentsInChildren<DynamicButton>().First(b => b.name == "InfoButton");
            Assert.True(Player.Program.RunUntil(() => button.alpha == 1, 120));
            button.OnButtonClick(button);
            var body = SkyCore.solar.gameObjects.First(b => b.solarObject == mars);
            Assert.True(Player.Program.RunUntil(() => InfoState.isInfoMode && body.IsReady, 600));
            Assert.NotNull(body.GetSurface("Solid").meshFilter.sharedMesh);

            BillingStandIn.PaidForTests = true;
            var entry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.PlanetsUpgrade");
            entry.PerformBasicAction();
            Assert.True(Player.Program.RunUntil(() => entry.State == StoreItemState.Installed, 600));

            // The interior takes the solid surface's material as it opens: the planet first shows
            // at the level of detail of the zoomed view, as the user sees it.
            Assert.True(Player.Program.RunUntil(() => !body.GetSurface("Solid").GetComponent<Evrerel.BaseResourceLoaderObject>().IsLoading, 300));
            var view = ui.GetComponentInChildren<InfoView>();
            var menu = view.transform.Find("MenuPanel/MenuScrollView");
            Tap(menu.Find("MenuInterior").GetComponent<Button>());
            Assert.True(Player.Program.RunUntil(() => body.SurfaceEnabled("Interior") && body.GetSurface("Interior").IsReady, 300));

            Tap(menu.Find("MenuAtlas").GetComponent<Button>());
            Assert.True(Player.Program.RunUntil(() => body.HasSurface("HD") && body.SurfaceEnabled("Atlas") && body.SurfaceEnabled("HD"), 300));
            var header = view.GetComponentInChildren<AtlasList>().GetComponentsInChildren<ListItem>().First(x => x.name.StartsWith("HeaderWithComment"));
            Assert.Equal("Chasmata", header.GetChild<SpriteText>("Text").Text);
            // A swipe scrolls the list; a feature's tap turns the planet to it, and the screen's
            // centre reads its place.
            Tap(view.GetChildRecursively<Button>("SlideButton"));
            var atlas = view.GetComponentInChildren<AtlasList>();
            var shown = atlas.GetComponentsInChildren<ListItem>().Select(r => r.GetChild<SpriteText>("Text").Text).ToList();
            Swipe(new[] { new Vector2(540, 300) }, new[] { new Vector2(540, 700) });
            var row = atlas.GetComponentsInChildren<ListItem>().First(r => !shown.Contains(r.GetChild<SpriteText>("Text").Text) && r.position.y > -700 && r.position.y < 400);
            var feature = Enumerable.Range(0, AtlasProvider.Instance.CurrentAtlas.FeatureDataCount).Select(AtlasProvider.Instance.CurrentAtlas.GetFeatureDataByIndex)
                .First(f => f.name == row.GetChild<SpriteText>("Text").Text);
            Tap(row);
            double lon = 0, lat = 0;
            Assert.True(Player.Program.RunUntil(() => SkyCore.infoCamera.ScreenToLonLat(new Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0), out lon, out lat)
                && Math.Abs(lon - feature.lon) < 1 && Math.Abs(lat - feature.lat) < 1, 300), feature.name + " " + lon + " " + lat);

            Tap(menu.Find("MenuMissions").GetComponent<Button>());
            Assert.True(Player.Program.RunUntil(() => view.GetComponentInChildren<MissionList>() != null, 120));
            var missions = view.GetComponentInChildren<MissionList>();
            Assert.Equal(8, missions.ItemCount(0));
            Assert.Contains(missions.GetComponentsInChildren<SpriteText>(), t => t.Text == "Curiosity");
            // The missions stand on the planet with their models from the upgrade's content.
            Assert.True(Player.Program.RunUntil(() => SkyCore.solar.gameObjects.Count(b => b.solarObject.type == SkyObjectType.Mission && b.GetComponentInChildren<Evrerel.PrefabResourceLoaderObject>().lodGameObject != null) == 8, 120));
            // Back closes it; the info state is the process's.
            Tap(view.transform.Find("NavigationBar/BackButton").GetComponent<Button>());
            Assert.True(Player.Program.RunUntil(() => !InfoState.isInfoMode, 120));
        }
    }
}
