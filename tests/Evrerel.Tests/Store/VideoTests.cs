using System;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evrerel.Tests.Store
{
    public class VideoTests : IDisposable
    {
        readonly StoreWorld world = new StoreWorld();

        public void Dispose()
        {
            world.Dispose();
        }

        SWKVideosManager Start()
        {
            var store = StoreProvider.Instance;
            world.RunUntil(() => store.GetStoreEntryByInAppID("SWStore.SWKMovies").SellPriceAvailable, "prices");
            // The menu's videos item starts the catalogue and its offer, as the player opens the menu.
            SkyCore.interfaceScript = null;
            typeof(MenuBuilder).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            SceneManager.SceneBuilder = Player.SkyScene.Build;
            SceneManager.LoadScene("Sky");
            world.RunUntil(() => SkyCore.interfaceScript != null, "the Sky scene");
            world.Frames(2);
            var menuButton = SkyCore.interfaceScript.GetChild<Button>("MenuButton");
            InputSimulator.BeginTouch(0, menuButton.position + new Vector2(Screen.width, Screen.height) / 2);
            world.Frames(1);
            InputSimulator.EndTouch(0);
            world.RunUntil(() => SWKVideosManager.Instance != null, "the menu's videos item");
            var manager = SWKVideosManager.Instance;
            manager.RegisterMenuItemClick();
            world.RunUntil(() => SWKVideosProvider.Instance.Items != null && manager.ShouldShowList(), "the catalogue and the offer");
            return manager;
        }

        [Fact]
        public void CatalogueLoadsAndTheOfferLocksTheVideosPastTheFreeOnes()
        {
            var manager = Start();
            Assert.Equal(new[] { "Moon", "Mars", "Saturn", "Orion" }, SWKVideosProvider.Instance.Items.Select(i => i.Name));
            Assert.Equal("http://cdn.example/videos/moon_295x166.jpg", SWKVideosProvider.Instance.Items[0].ThumbImageUrl);
            Assert.Equal(2, manager.ShouldUnlockFirstNVideoItems());
            Assert.Equal("$0.99", manager.SWKVideosPrice);
        }

        [Fact]
        public void UsingUpTheFreeViewsLocksEveryVideoAndAnUnpaidPurchaseChangesNothing()
        {
            var manager = Start();
            var item = SWKVideosProvider.Instance.Items[0];
            for (int i = 0; i < 10; i++)
                manager.RegisterItemPlayClick(item);
            Assert.Equal(0, manager.ShouldUnlockFirstNVideoItems());

            manager.BuySWKVideos("test");
            var entry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.SWKMovies");
            world.RunUntil(() => entry.ButtonState == StoreActionButtonState.Buy, "the purchase answer");
            Assert.Equal(0, manager.ShouldUnlockFirstNVideoItems());
        }
    }
}
