/*
 * Tests the videos catalogue and its offer through the sky interface. Start waits for store
 * prices, opens the menu, waits for the videos manager and its menu row, taps the row, and waits
 * until the catalogue is loaded and the manager allows the list. The tests then check which videos
 * are locked, the thumbnail address and the price. They also check that free views used up by play
 * clicks, and an unpaid purchase, leave no video unlocked.
 */
using System;
using System.Linq;
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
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
            // Prices must be known before the interface starts, because the offer and the price
            // text depend on them.
            world.RunUntil(() => store.GetStoreEntryByInAppID("SWStore.SWKMovies").SellPriceAvailable, "prices");
            // The menu's videos item starts the catalogue and its offer as the player opens the
            // menu, shows once the offer allows it, and opens the videos screen.
            var ui = world.StartSky();
            world.Tap(ui.GetChild<Button>("MenuButton"));
            world.RunUntil(() => SWKVideosManager.Instance != null, "the menu's videos item");
            var manager = SWKVideosManager.Instance;
            ListItem item = null;
            // The assignment inside the lambda keeps the row whose text matches the localized
            // videos title, so it can be tapped once found.
            world.RunUntil(() => (item = ui.GetComponentsInChildren<ListItem>().FirstOrDefault(row => row.GetChild<SpriteText>("Text").Text == Localization.Localize("SWKVideos"))) != null, "the videos item to show");
            world.Tap(item);
            world.RunUntil(() => SWKVideosProvider.Instance.Items != null && manager.ShouldShowList(), "the catalogue and the offer");
            return manager;
        }

        [Fact]
        public void CatalogueLoadsAndTheOfferLocksTheVideosPastTheFreeOnes()
        {
            var manager = Start();
            var view = SkyCore.interfaceScript.GetComponentInChildren<SWKVideosView>();
            world.RunUntil(() => view.IsOpened && view.GetComponentsInChildren<SWKVideoItemView>().Length == 4, "the videos screen with the catalogue");
            Assert.Equal(new[] { "Moon", "Mars", "Saturn", "Orion" }, view.GetComponentsInChildren<SWKVideoItemView>().Select(v => v.VideoItem.Name));
            // The first two videos are free and the rest are locked, matching
            // ShouldUnlockFirstNVideoItems returning 2.
            Assert.Equal(new[] { false, false, true, true }, view.GetComponentsInChildren<SWKVideoItemView>().Select(v => v.IsLocked));
            Assert.Equal("http://cdn.example/videos/moon_295x166.jpg", SWKVideosProvider.Instance.Items[0].ThumbImageUrl);
            Assert.Equal(2, manager.ShouldUnlockFirstNVideoItems());
            Assert.Equal("$0.99", manager.SWKVideosPrice);
        }

        [Fact]
        public void UsingUpTheFreeViewsLocksEveryVideoAndAnUnpaidPurchaseChangesNothing()
        {
            var manager = Start();
            var item = SWKVideosProvider.Instance.Items[0];
            // Ten play clicks on the same video use up the free views, after which no video is
            // unlocked.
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
