using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Surfaces
{
    /// <summary>
    /// A planet's body loads its surface at the level of detail of its size on the screen, and
    /// its surface modes open and close the atlas, HD and interior surfaces through its queue.
    /// </summary>
    public class SurfaceModeTests : Sky.SkyFixture, IDisposable
    {
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        readonly string streamingAssets = Path.Combine(Path.GetTempPath(), "streaming-" + Path.GetRandomFileName());

        public SurfaceModeTests()
        {
            // The engine's reset unloads the views that the surface loader keeps for the process.
            typeof(SurfaceLoader).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // The app as shipped, with the default planet mesh (one level only) in its bundles.
            foreach (string file in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(streamingAssets, Path.GetRelativePath(Application.streamingAssetsPath, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.CreateDirectory(Path.Combine(streamingAssets, "Planets", "Mesh"));
            File.WriteAllText(Path.Combine(streamingAssets, "Planets", "Mesh", "Default00.unity3d"), "bundle");
            EngineSettings.Set("streamingAssetsPath", streamingAssets);

            // The planets upgrade installed by the store: Mars's interior, two meshes and a texture.
            string interiors = Path.Combine(Utils.persistentDataPath, "Storage", "SWStore.PlanetsUpgrade", "Interiors");
            Directory.CreateDirectory(Path.Combine(interiors, "Mesh"));
            Directory.CreateDirectory(Path.Combine(interiors, "Textures"));
            File.WriteAllText(Path.Combine(interiors, "Mesh", "Mars0.unity3d"), "bundle");
            File.WriteAllText(Path.Combine(interiors, "Mesh", "Mars1.unity3d"), "bundle");
            File.WriteAllText(Path.Combine(interiors, "Textures", "Mars.unity3d"), "bundle");
        }

        public new void Dispose()
        {
            base.Dispose();
            Directory.Delete(streamingAssets, true);
        }

        static bool Open(BaseBody body, string surface)
        {
            return body.HasSurface(surface) && body.SurfaceEnabled(surface);
        }

        [Fact]
        public void FlyingToMarsLoadsItsSurfaceAndItsModesOpenAndCloseTheAtlasHDAndInterior()
        {
            OpenSky(Feb25);
            StarWalkTimeManager.Instance.JDspeed = 0;
            var mars = (SolarObject)Find("Mars");
            BaseBody body = GameObject.Find("Sky/Solar/Mars").GetComponent<BaseBody>();
            var changes = new List<string>();
            BaseBody.OnSurfaceChanged += (b, name) => { if (b == body) changes.Add(name + (b.SurfaceEnabled(name) ? "+" : "-")); };

            // Select Mars and fly to it: once on the screen it loads its surface for its size there.
            SkyCore.skyViewer.SetObserverCamera(mars, 14, null);
            Assert.True(Player.Program.RunUntil(() => !SkyCore.skyViewer.IsAnimating, 600));
            body.IsVisible = true;
            Assert.True(Player.Program.RunUntil(() => body.IsReady, 600));
            var solid = body.GetSurface("Solid");
            Assert.True(SkyCore.skyViewer.LODNumber(mars) >= 3);
            Assert.NotNull(solid.meshFilter.sharedMesh);

            // The atlas mode keeps the planet and opens its labels and HD tiles, once they are ready.
            AtlasProvider.Instance.LoadAtlasForPlanet(mars.tag, (float)mars.baseObject.Radius);
            body.SurfaceMode = "AtlasMode";
            Assert.True(Player.Program.RunUntil(() => Open(body, "Atlas") && changes.Count == 3, 600));
            Assert.Equal(new[] { "Solid+", "Atlas+", "HD+" }, changes);

            // The interior mode closes them all, the planet last, then cuts the planet open.
            changes.Clear();
            body.SurfaceMode = "InteriorMode";
            Assert.True(Player.Program.RunUntil(() => changes.Count == 4, 1200));
            Assert.Equal(new[] { "Atlas-", "HD-", "Solid-", "Interior+" }, changes);
            Assert.True(Open(body, "Interior"));
        }
    }
}
