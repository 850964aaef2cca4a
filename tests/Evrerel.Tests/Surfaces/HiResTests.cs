using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky.HiRes;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Surfaces
{
    public class HiResTests : IDisposable
    {
        static readonly string[] Faces = { "zm", "xp", "zp", "xm", "yp", "ym" };
        readonly string tiles;

        public HiResTests()
        {
            EngineLoop.Reset();
            SdkStandIns.StandIns.ResetAll();
            EngineSettings.Set("persistentDataPath", Path.Combine(Path.GetTempPath(), "evrerel-tests"));
            Dispatcher.Instance.Ensure();
            // The program keeps the first persistent folder it is given for the process.
            tiles = Path.Combine(StoreEntry.StorageDir(), "Moon");
        }

        public void Dispose()
        {
            EngineSettings.Reload();
            Directory.Delete(tiles, true);
        }

        // The Moon's tiles down to level 2, as the store installs them: <face>/_MainTex/<level>_<x>_<y>.jpeg,
        // each image 8 pixels wide and as tall as its level.
        void InstallTiles()
        {
            foreach (string face in Faces)
            {
                string dir = Path.Combine(tiles, face, "_MainTex");
                Directory.CreateDirectory(dir);
                for (int level = 0; level <= 2; level++)
                {
                    byte[] image = new Texture2D(8, level + 1).EncodeToPNG();
                    for (int x = 0; x < 1 << level; x++)
                    {
                        for (int y = 0; y < 1 << level; y++)
                        {
                            File.WriteAllBytes(Path.Combine(dir, level + "_" + x + "_" + y + ".jpeg"), image);
                        }
                    }
                }
            }
        }

        // A unit Moon at the origin seen from distance along +z, its tiles capped at maxLevel.
        static Obj6 ViewMoon(double distance, int maxLevel, int frames = 400)
        {
            var camera = new GameObject("ObserverCamera");
            camera.AddComponent<Camera>();
            var viewer = camera.AddComponent<SkyViewerScript>();
            EngineLoop.Tick(0.03f);
            viewer.Position = new Vector3D(0, 0, -distance);
            viewer.Rotation = QuaternionD.identity;

            var obj6 = new GameObject("Obj6").AddComponent<Obj6>();
            obj6.Init("moon", 4, 5);
            obj6.AddLayer(new List<string> { "_MainTex" }, "Surface/PlanetBump", "MainSurface");
            obj6.hasCamera = true;
            obj6.solarObjectPosition = Vector3D.zero;
            obj6.SetCommonDrawLayer(maxLevel);
            // Tile choice and texture reads spread over frames; the reads end on other threads.
            for (int i = 0; i < frames && !(obj6.IsReady && Loaded(obj6)); i++)
            {
                EngineLoop.Tick(0.03f);
                System.Threading.Thread.Sleep(2);
            }
            return obj6;
        }

        static bool Loaded(Obj6 obj6)
        {
            return obj6.layers[0].objArray.All(o => o.tileList.All(t => t.MaterialReady));
        }

        static string[] Tiles(Obj6 obj6, string face)
        {
            return obj6.layers[0].objArray.First(o => o.name == face).tileList.Select(t => t.level + "_" + t.x + "_" + t.y).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void TilesFollowTheViewersDistanceUpToTheLevelCapAndReadTheirOwnFiles()
        {
            InstallTiles();

            Obj6 far = ViewMoon(20, 4);
            Assert.All(Faces, face => Assert.Equal(new[] { "0_0_0" }, Tiles(far, face)));
            Assert.True(far.IsReady);

            Obj6 middle = ViewMoon(3, 4);
            Assert.Equal(new[] { "0_0_0", "1_0_0", "1_0_1", "1_1_0", "1_1_1" }, Tiles(middle, "zm"));
            Assert.Equal(new[] { "0_0_0" }, Tiles(middle, "zp"));

            // Close up, the centre of the facing side would take level 4; the cap keeps it at 2.
            Obj6 near = ViewMoon(1.5, 2);
            Assert.Equal(new[] { "0_0_0", "1_0_0", "1_0_1", "1_1_0", "1_1_1", "2_1_1", "2_1_2", "2_2_1", "2_2_2" }, Tiles(near, "zm"));
            Assert.Equal(new[] { "0_0_0" }, Tiles(near, "zp"));
            // Every tile shows the image of its own level, read from its file.
            Assert.True(Loaded(near));
            foreach (ObjTile tile in near.layers[0].objArray[0].tileList)
            {
                Assert.Equal(tile.level + 1, tile.texList[0].tex.height);
            }
        }

        [Fact]
        public void AMissingTileFileLeavesTheParentsImageAndTheQueueGoesOn()
        {
            InstallTiles();
            File.Delete(Path.Combine(tiles, "zm", "_MainTex", "1_0_0.jpeg"));

            Obj6 middle = ViewMoon(3, 4, 100);
            var chosen = middle.layers[0].objArray[0].tileList;
            ObjTile missing = chosen.Single(t => t.level == 1 && t.x == 0 && t.y == 0);
            Assert.False(missing.MaterialReady);
            Assert.Equal(0, missing.texList[0].level);
            Assert.All(chosen.Where(t => t != missing), t => Assert.True(t.MaterialReady));
        }
    }
}
