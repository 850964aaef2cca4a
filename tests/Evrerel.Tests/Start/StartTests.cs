/*
 * Launches the whole program from the loading scene and checks what the start produces. This
 * covers the Sky scene's root objects, SDK setup and crash report keys. It also covers a shortcut
 * leading to the SkyLive scene, a remote config variant kept across two launches, and a kept
 * text-experiment variant that answers before the localization table.
 */
using System.Collections.Generic;
using System.IO;
using Evrerel.Service;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evrerel.Tests.Start
{
    public class StartTests : StartFixture
    {
        // The loading scene's RunApplication starts the services and loads the Sky scene.
        [Fact]
        public void StartLoadsTheSkyScene()
        {
            // Launch with no condition and a limit of 0 returns while the loading scene is still
            // up, so the LoadingCamera can be found.
            Player.Program.Launch(null, 0);
            Assert.NotNull(Utils.FindComponent<LoadingCamera>("/LoadingCamera"));
            // The Sky Dome and the greeting experiment's config key together mark a finished
            // start.
            Assert.True(Player.Program.RunUntil(() => GameObject.Find("Sky Dome") != null && PlayerPrefs.HasKey("OpenGreetingScreenExperiment_v1.Config"), 600));

            foreach (string name in new[] { "Sky", "Sky Dome", "Interface", "ObserverCamera", "Constellations" })
                Assert.NotNull(GameObject.Find(name));
            Assert.True(FB.IsInitialized);
            // The app is activated exactly once during the start.
            Assert.Equal(1, FB.ActivateAppCount);
            Assert.Equal("en", Fabric.Crashlytics.Crashlytics.KeyValues["systemLanguage"]);
            Assert.Equal("Tutorial", PlayerPrefs.GetString("OpenGreetingScreenExperiment_v1.Config"));
        }

        // A home-screen shortcut ending in "openskylive" loads the SkyLive scene instead.
        [Fact]
        public void SkyLiveShortcutLoadsTheSkyLiveScene()
        {
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            PlayerPrefs.Save();
            Player.Program.Launch(null, 0);
            var built = new List<string>();
            var build = SceneManager.SceneBuilder;
            // Wraps the scene builder to record each scene name while still building the scene.
            SceneManager.SceneBuilder = name => { built.Add(name); build(name); };
            // The private shortcut handler is invoked by reflection with a type made of the app
            // identifier plus .openskylive.
            typeof(ExternalActivity).GetMethod("OnShortcutHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { "{\"type\": \"" + Application.identifier + ".openskylive\"}" });

            Assert.True(Player.Program.RunUntil(() => built.Count > 0, 300));
            Assert.Equal(new[] { "SkyLive" }, built);
        }

        // The config comes from the server, a variant is picked by weight and kept for the next start.
        [Fact]
        public void RemoteConfigKeepsItsVariantAcrossStarts()
        {
            float first = 0, second = 0;
            // Each launch waits until the value is non-zero, and the assignment inside the
            // condition keeps the last value read.
            Player.Program.Launch(() => (first = RemoteConfig.Instance.GetValue<float>("google_event_skip_probability")) != 0, 300);
            int chosen = PlayerPrefs.GetInt("config-google_event_skip_probability-1", -1);
            Player.Program.Launch(() => (second = RemoteConfig.Instance.GetValue<float>("google_event_skip_probability")) != 0, 300);

            // Variant index 0 gives 0.5 and the other gives 0.9; the second launch must read the
            // same value back.
            Assert.Equal(chosen == 0 ? 0.5f : 0.9f, first);
            Assert.Equal(first, second);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "remote_config.json")));
        }

        // Texts come from the tables, and the kept text-experiment variant answers before them.
        [Fact]
        public void TextExperimentAnswersBeforeTheTable()
        {
            // Kept variant 1 of store_title_v1 must answer before the table does.
            PlayerPrefs.SetInt("TextExperimentstore_title_v1", 1);
            PlayerPrefs.Save();
            string title = null;
            // Waits until the title is no longer the table's Store.
            Player.Program.Launch(() => (title = Localization.Localize("STORE_NAVIGATION_TITLE")) != "Store", 300);

            Assert.Equal("Shop", title);
            Assert.Equal("Shop", Localization.Localize("STORE_NAVIGATION_TITLE", "store"));
            Assert.Equal("Cancel", Localization.Localize("Cancel"));
            Assert.Equal(1, PlayerPrefs.GetInt("TextExperimentstore_title_v1"));
        }
    }
}
