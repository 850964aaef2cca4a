using System;
using System.IO;
using System.Net.Http;
using System.Text;
using EvrerelServer;
using SdkStandIns;
using UnityEngine;

namespace Evrerel.Tests.Start
{
    /// <summary>
    /// One test's world: a fresh local server the program's hosts point at, fresh data folders
    /// (and so fresh PlayerPrefs), a reset engine and stand-ins.
    /// </summary>
    public class StartFixture : IDisposable
    {
        protected readonly LocalServer Server = new LocalServer();
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
        static readonly HttpClient Http = new HttpClient();

        public StartFixture()
        {
            Directory.CreateDirectory(Folder);
            EngineSettings.Reload();
            EngineSettings.Set("persistentDataPath", Path.Combine(Folder, "persistent"));
            EngineSettings.Set("temporaryCachePath", Path.Combine(Folder, "cache"));
            Player.Program.PointHostsAt(Server.Start(0, LocalServer.FindDefaultDataDir()));
            EngineLoop.Reset();
            StandIns.ResetAll();
            Localization.LocalizationMapper = null;
            // The info screen's state is the process's: a test that ended in it leaves it open.
            Evrerel.Sky.InfoState.isInfoMode = Evrerel.Sky.InfoState.IsAnimating = false;
            Evrerel.Sky.InfoState.skyObject = Evrerel.Sky.InfoState.prevSkyObject = null;
            Evrerel.Sky.InfoState.FlyProgress = 0;
            Evrerel.Sky.InfoState.infoFade = Evrerel.Sky.InfoState.solarInfoFade = 1;
            // So are the info screen's sections and objects, the handlers of the last tests'
            // engines, and the observer with its last fix.
            typeof(Evrerel.StarWalk.InfoProvider).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            Evrerel.StarWalk.InfoProvider.OnInfoModeChanged = null;
            Evrerel.StarWalk.InfoProvider.OnChangeInfoObject = null;
            Evrerel.StarWalk.InfoProvider.OnSelectObject = null;
            Evrerel.Sky.BaseBody.OnSurfaceChanged = null;
            Evrerel.StarWalk.SkyCore.navigator = new Evrerel.Sky.Navigator();
            // The program keeps the device's data folders once asked: this test's are new.
            foreach (var name in new[] { "persistentDataPathAndroid", "otherPersistentDataPathAndroid" })
                typeof(Utils).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, string.Empty);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Server.Stop();
            EngineSettings.Reload();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Fingers (one, or two for a pinch) moved from their points to others over a few frames
        /// and lifted while they move (or held still for holdFrames first), then frames for what
        /// they started to settle.
        /// </summary>
        protected static void Swipe(Vector2[] from, Vector2[] to, int holdFrames = 0)
        {
            for (int f = 0; f < from.Length; f++)
                InputSimulator.BeginTouch(f, from[f]);
            for (int step = 1; step <= 4; step++)
            {
                Player.Program.RunUntil(null, 1);
                for (int f = 0; f < from.Length; f++)
                    InputSimulator.MoveTouch(f, Vector2.Lerp(from[f], to[f], step / 4f));
            }
            Player.Program.RunUntil(null, holdFrames);
            for (int f = 0; f < from.Length; f++)
                InputSimulator.EndTouch(f);
            Player.Program.RunUntil(null, 60);
        }

        // The server's admin paths (stubs/Server/README.md).
        protected string Admin(string method, string path, string body = "")
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Server.BaseUrl + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }
    }
}
