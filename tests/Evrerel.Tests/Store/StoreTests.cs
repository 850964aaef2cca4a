using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.BillingSystem;
using Evrerel.Interface;
using Evrerel.StarWalk;
using ICSharpCode.SharpZipLib.Zip;
using SdkStandIns.Android;
using Xunit;

namespace Evrerel.Tests.Store
{
    public class StoreTests : System.IDisposable
    {
        readonly StoreWorld world = new StoreWorld();

        public void Dispose()
        {
            world.Dispose();
        }

        /// <summary>
        /// Store prefs are loaded before the lookup. The wait ensures SellPrice and the button
        /// states reflect billing answers, not defaults.
        /// </summary>
        StoreEntry Open(string inappID)
        {
            var store = StoreProvider.Instance;
            store.LoadStorePrefs();
            var entry = store.GetStoreEntryByInAppID(inappID);
            world.RunUntil(() => entry.SellPriceAvailable, "prices from billing");
            return entry;
        }

        [Fact]
        public void StoreShowsCatalogueWithPricesAndAnUnpaidPurchaseLeavesEverythingLocked()
        {
            var entry = Open("SWStore.ExtSS");
            var store = StoreProvider.Instance;
            Assert.Equal(2, store.GetTabCount());
            // Tab 0 with section -1 holds the bundle at index 0; the opened entry must appear
            // somewhere in section 0 of tab 1.
            Assert.Equal("SWStore.UnlockAndSkypack", store.GetStoreItem(0, -1, 0).inappID);
            Assert.Contains(Enumerable.Range(0, store.GetItemsCount(1, 0)), i => store.GetStoreItem(1, 0, i) == entry);
            Assert.Equal("$0.99", entry.SellPrice);

            entry.PerformBasicAction();
            Assert.Equal(StoreActionButtonState.Wait, entry.ButtonState);
            world.RunUntil(() => entry.ButtonState == StoreActionButtonState.Buy, "the purchase answer");
            // A restore after the unpaid purchase must not mark any item, bundle or sale variant
            // as bought, nor install or download anything.
            Billing.Instance.RestoreItems();
            world.Frames(5);

            foreach (var id in new[] { "SWStore.Unlock", "SWStore.UnlockAndSkypack", "SWStore.UnlockAndSkypackSale", "SWStore.Satellites",
                "SWStore.DSO", "SWStore.ExtSS", "SWStore.PlanetsUpgrade", "SWStore.Constellations" })
            {
                Assert.False(store.ItemBought(id), id);
            }
            Assert.False(store.ItemInstalled("SWStore.PlanetsUpgrade"));
            Assert.False(File.Exists(Path.Combine(StoreEntry.StorageDir(), "SWStore.ExtSS.zip")));
        }

        [Fact]
        public void StoreScreenShowsTheCatalogueWithPricesAndBuyingFromItEndsUnpaid()
        {
            BillingStandIn.PriceText = "$2.99";
            var ui = world.StartSky();
            // Where the search and the info screen send a locked object: the store at its item.
            ui.OpenStore("SWStore.DSO");
            var view = ui.GetComponentInChildren<SWStoreView>();
            var buy = view.GetChildRecursively<StoreButton>("ActionButton-Description");
            world.RunUntil(() => view.IsOpened && buy.Caption.Text == "$2.99", "the store at the item with its price");

            world.Tap(buy);
            world.RunUntil(() => BillingStandIn.Calls.Contains("purchaseItem evrerel.dso"), "the purchase");
            var dso = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO");
            world.RunUntil(() => dso.ButtonState == StoreActionButtonState.Buy, "the purchase answer");
            Assert.Equal("$2.99", buy.Caption.Text);
            Assert.False(StoreProvider.Instance.ItemBought("SWStore.DSO"));
            Assert.Equal(StoreItemState.Stored, dso.State);

            // Back from the item: the bundle card above the grid of the content tab (two items a row).
            world.Tap(view.GetChildRecursively<Button>("BackButton"));
            world.RunUntil(() => view.GetComponentsInChildren<StoreItemSimple>().Length > 0, "the catalogue");
            Assert.Equal(3, view.GetComponentInChildren<SWStoreList>().ItemCount(0));
            var cells = view.GetComponentsInChildren<StoreActionButton>();
            Assert.Equal(new[] { "StoreActionButton_SWStore.Constellations", "StoreActionButton_SWStore.DSO" }, cells.Select(b => b.name));
            Assert.All(cells, b => Assert.Equal("$2.99", b.BuyText));
            // The bundle card's split button shows the price in its right caption.
            Assert.Equal("$2.99", view.GetComponentInChildren<SplittedStoreButton>().RightCaption);
        }

        [Fact]
        public void PaidPurchaseDownloadsTheContentUnzipsItIntoStorageAndInstallsTheItem()
        {
            var entry = Open("SWStore.ExtSS");
            // With a paid answer, the purchase goes on to download, unzip and install.
            BillingStandIn.PaidForTests = true;

            entry.PerformBasicAction();
            world.RunUntil(() => entry.State == StoreItemState.Installed, "the item to install");

            string dir = Path.Combine(StoreEntry.StorageDir(), "SWStore.ExtSS");
            Assert.StartsWith("Extended solar system", File.ReadAllText(Path.Combine(dir, "ExtSS", "objects.txt")));
            // The downloaded zip is removed once its contents are extracted.
            Assert.False(File.Exists(Path.Combine(StoreEntry.StorageDir(), "SWStore.ExtSS.zip")));
            Assert.True(StoreProvider.Instance.ItemBought("SWStore.ExtSS"));
            Assert.False(StoreProvider.Instance.ItemBought("SWStore.DSO"));
        }

        [Fact]
        public void CancelledPurchaseIsNoFailureButAnErrorIsAndBothLeaveTheItemForSale()
        {
            var entry = Open("SWStore.DSO");
            int failures = 0;
            StoreProvider.Instance.OnUnlockFailed += code => failures++;

            entry.PerformBasicAction();
            world.RunUntil(() => entry.ButtonState == StoreActionButtonState.Buy, "the cancel answer");
            Assert.Equal(0, failures);

            // An error answer raises the failure event exactly once, and the item stays for sale.
            BillingStandIn.UnpaidPurchaseResult = BillingStandIn.Error;
            entry.PerformBasicAction();
            world.RunUntil(() => entry.ButtonState == StoreActionButtonState.Buy, "the error answer");
            Assert.Equal(1, failures);
            Assert.Equal(StoreItemState.Stored, entry.State);
        }

        [Fact]
        public void DownloadBrokenOffPausesTheItemAndResumingLoadsOnlyTheRest()
        {
            string path = "store.example/storage/SWStore.ExtSS/Android/1/SWStore.ExtSS.zip";
            byte[] zip = File.ReadAllBytes(Path.Combine(EvrerelServer.LocalServer.FindDefaultDataDir(), path));
            // The server first serves only the first 100 bytes of the real zip, so the download
            // ends short.
            world.PutFile(path, zip.Take(100).ToArray());
            var entry = Open("SWStore.ExtSS");
            BillingStandIn.PaidForTests = true;

            entry.PerformBasicAction();
            // A short file pauses the item, which is already bought, with 100 bytes loaded.
            world.RunUntil(() => entry.ButtonState == StoreActionButtonState.Pause && entry.LoadedSize == 100, "the short file to pause the item");
            Assert.Equal(StoreItemState.StoreItemBought, entry.State);

            // The full file goes back on the server, and Install(true) continues from the 100
            // bytes already loaded.
            world.PutFile(path, zip);
            entry.Install(true);
            world.RunUntil(() => entry.State == StoreItemState.Installed, "the resumed download");
            // The check of the file, the short load and the load of the rest: no second full load.
            Assert.Contains("\"count\":3", world.Get("/_test/requests?path=/" + path).Replace(" ", ""));
        }

        [Fact]
        public void ZipEntriesPointingOutsideTheStorageFolderAreNotWritten()
        {
            // Builds a zip with one entry that climbs out of the target through "../" and one that
            // stays inside.
            string zipPath = Path.Combine(world.Root, "evil.zip");
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                foreach (var name in new[] { "../outside.txt", "inside/ok.txt" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
            }
            string target = Path.Combine(world.Root, "storage", "item");

            Zip.ExtractFiles(zipPath, target);

            Assert.True(File.Exists(Path.Combine(target, "inside", "ok.txt")));
            // Extracting into storage/item would put the "../" entry at storage/outside.txt; only
            // the inside entry may be written.
            Assert.False(File.Exists(Path.Combine(world.Root, "storage", "outside.txt")));
        }
    }
}
