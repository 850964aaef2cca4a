using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using EvrerelServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evrerel.Tests.Store
{
    /// <summary>
    /// A fresh start of the store's side of the program for one test: its own folders and
    /// preferences, the local server behind the placeholder hosts, and the program's singletons
    /// dropped so the next use builds them anew.
    /// </summary>
    public sealed class StoreWorld : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();
        readonly LocalServer m_Server = new LocalServer();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "store-" + Path.GetRandomFileName());

        public StoreWorld()
        {
            Directory.CreateDirectory(Root);
            int port = m_Server.Start(0, LocalServer.FindDefaultDataDir());
            EngineSettings.Reload();
            EngineSettings.Set("persistentDataPath", Path.Combine(Root, "persistent"));
            EngineSettings.Set("temporaryCachePath", Path.Combine(Root, "cache"));
            Player.Program.PointHostsAt(port);
            EngineLoop.Reset();
            SdkStandIns.StandIns.ResetAll();
            DropSingletons();
        }

        public string ServerUrl { get { return m_Server.BaseUrl; } }

        // The program's singletons, dropped so the next use (or the next start) builds them anew.
        static readonly string[] s_Singletons = { "StoreProvider._instance", "Evrerel.BillingSystem.Billing._instance", "TuneStore._storeInitialized",
            "LimitedTimeOfferEngine._instance", "Evrerel.StarWalk.LimitedTimeOfferLayoutProvider.instance", "Evrerel.StarWalk.AccountManager.instance",
            "SWKVideosProvider._instance", "SWKVideosManager._instance", "RemoteFileLoader.RemoteFileAdded",
            "StoreProvider.OnSomethingChanged", "StoreProvider.OnHiddenItemRestored", "Utils.persistentDataPathAndroid", "Utils.otherPersistentDataPathAndroid" };

        static void DropSingletons()
        {
            foreach (var name in s_Singletons)
            {
                int dot = name.LastIndexOf('.');
                var field = typeof(StoreProvider).Assembly.GetType(name.Substring(0, dot)).GetField(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : field.FieldType == typeof(string) ? string.Empty : null);
            }
        }

        /// <summary>
        /// The program started as the player starts it (its RunApplication starts the store's
        /// services: the offer, the account); the PlayerPrefs saved so far are what it finds.
        /// </summary>
        public void Launch()
        {
            PlayerPrefs.Save();
            DropSingletons();
            Player.Program.Launch(null, 0);
        }

        /// <summary>
        /// The offer as the program starts it.
        /// </summary>
        public LimitedTimeOfferEngine StartOffer()
        {
            Launch();
            return LimitedTimeOfferEngine.Instance;
        }

        /// <summary>
        /// The account as the program starts it.
        /// </summary>
        public AccountManager StartAccount()
        {
            Launch();
            return AccountManager.Instance;
        }

        public const string AccountServer = "http://www.company.example";

        /// <summary>
        /// The Sky scene as the player builds it, run until its UI root has started.
        /// </summary>
        public InterfaceScript StartSky()
        {
            SkyCore.interfaceScript = null;
            // The menu builder keeps its prefab copies for the whole process.
            typeof(MenuBuilder).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The first start's greeting seen: no screen lies over the UI.
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            PlayerPrefs.SetInt("ShowTutorialCustom", 0);
            SceneManager.SceneBuilder = Player.SkyScene.Build;
            SceneManager.LoadScene("Sky");
            RunUntil(() => SkyCore.interfaceScript != null, "the Sky scene");
            Frames(2);
            return SkyCore.interfaceScript;
        }

        /// <summary>
        /// A finger down and up on the control's centre.
        /// </summary>
        public void Tap(Control control)
        {
            InputSimulator.BeginTouch(0, control.position + new Vector2(Screen.width, Screen.height) / 2);
            Frames(1);
            InputSimulator.EndTouch(0);
            Frames(1);
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after a generous number of frames.
        /// </summary>
        public void RunUntil(Func<bool> condition, string what)
        {
            Assert.True(Player.Program.RunUntil(condition, 3000), "Timed out waiting for " + what);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
                Thread.Sleep(2);
            }
        }

        public string Post(string path, byte[] body = null)
        {
            var response = s_Http.PostAsync(ServerUrl + path, new ByteArrayContent(body ?? new byte[0])).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        public string Get(string path)
        {
            return s_Http.GetStringAsync(ServerUrl + path).Result;
        }

        public void PutFile(string path, byte[] body)
        {
            s_Http.PutAsync(ServerUrl + "/_test/file/" + path, new ByteArrayContent(body)).Result.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            EngineSettings.Reload();
            m_Server.Stop();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
