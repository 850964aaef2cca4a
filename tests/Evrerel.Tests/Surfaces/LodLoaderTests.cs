using System;
using System.IO;
using Evrerel;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Surfaces
{
    public class LodLoaderTests : IDisposable
    {
        /// <summary>
        /// A random name for each test instance keeps runs from sharing files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "lod-" + Path.GetRandomFileName());

        public LodLoaderTests()
        {
            EngineLoop.Reset();
            SdkStandIns.StandIns.ResetAll();
            EngineSettings.Set("persistentDataPath", root);
            Dispatcher.Instance.Ensure();
        }

        public void Dispose()
        {
            EngineSettings.Reload();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// At most 200 rounds of one tick plus a 10 ms sleep, about two seconds. On timeout it
        /// returns silently, so the assertions that follow report the failure.
        /// </summary>
        static void TickUntil(Func<bool> done)
        {
            // File reads finish on other threads: frames run until done, for two seconds at most.
            for (int i = 0; i < 200 && !done(); i++)
            {
                EngineLoop.Tick(0.02f);
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void LevelFallsBackToTheNearestLowerBundleAndIsSharedUntilTheLastUserLetsGo()
        {
            // Only level 1 of the texture is installed.
            Directory.CreateDirectory(Path.Combine(root, "Tiles"));
            File.WriteAllText(Path.Combine(root, "Tiles", "Grid01.unity3d"), "bundle");
            var loader = new LodResourceLoader();

            LodResource<Texture> first = null;
            // Level 3 is asked for, but only Grid01 exists on disk, so the loader falls back to
            // level 1.
            var work = loader.LoadTextureAsync("Tiles/Grid", 3, r => first = r, ResourceSourceType.LocalAssetBundle);
            TickUntil(() => first != null);
            Assert.True(work.IsCompleted);
            Assert.Equal(1, first.Lod);
            Assert.Equal("Grid01", first.Asset.name);

            // The level asked for is now known: a second request completes from the cache at once.
            var second = loader.LoadTextureAsync("Tiles/Grid", 3, null, ResourceSourceType.LocalAssetBundle);
            Assert.True(second.IsCompleted);
            // Both requests share one asset instance, not two loads.
            Assert.Same(first.Asset, second.LoadedResource.Asset);

            first.Dispose();
            EngineLoop.Tick(0.02f);
            EngineLoop.Tick(0.02f);
            // After the first user disposes and two frames run, the entry is still cached because
            // the second request holds it.
            Assert.True(LodResourceCache.HasResource<Texture>("Tiles/Grid", 3));
            second.LoadedResource.Dispose();
            // Releasing the last user removes both the level 1 bundle and the level 3 entry that
            // pointed to it.
            TickUntil(() => !LodResourceCache.HasResource<Texture>("Tiles/Grid", 1));
            Assert.False(LodResourceCache.HasResource<Texture>("Tiles/Grid", 1));
            Assert.False(LodResourceCache.HasResource<Texture>("Tiles/Grid", 3));
        }

        [Fact]
        public void MissingAtEveryLevelGivesNoResourceAndFreesTheQueue()
        {
            var loader = new LodResourceLoader();
            // With no level on disk, the request completes at once, while the queue keeps
            // processing until later ticks finish.
            var work = loader.EnqueueLoadTextureAsync("Tiles/None", 2, null, ResourceSourceType.LocalAssetBundle);
            Assert.True(work.IsCompleted);
            Assert.True(loader.IsProcessingEnqueuedLoads());
            TickUntil(() => !loader.IsProcessingEnqueuedLoads());
            Assert.Null(work.LoadedResource);
        }
    }
}
