using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using EvrerelServer;
using SdkStandIns;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The start: does the engine's part and no more. Starts the local server (unless the setting
    /// localServer is false), makes the loading scene's object with RunApplication, builds the Sky
    /// scene when the program loads it, and runs the given number of frames (default 300) at 30 a
    /// second, or until the program quits.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 30f;

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
            LocalServer server = null;
            if (EngineSettings.GetBool("localServer", true))
            {
                server = new LocalServer();
                PointHostsAt(server.Start(0, LocalServer.FindDefaultDataDir()));
            }
            try
            {
                Start();
                Stopwatch clock = Stopwatch.StartNew();
                for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
                {
                    EngineLoop.Tick(FrameTime);
                    int wait = (int)((i + 1) * FrameTime * 1000 - clock.ElapsedMilliseconds);
                    if (wait > 0)
                    {
                        Thread.Sleep(wait);
                    }
                }
                if (!EngineLoop.QuitRequested)
                {
                    EngineLoop.Quit();
                }
            }
            finally
            {
                if (server != null)
                {
                    server.Stop();
                }
            }
            return 0;
        }

        // The loading scene's object, and the Sky scene's builder.
        static GameObject Start()
        {
            SceneManager.SceneBuilder = SkyScene.Build;
            SceneManager.SceneBuilder += SkyLiveScene.Build;
            GameObject loading = new GameObject("RunApplication");
            loading.AddComponent<RunApplication>();
            return loading;
        }

        /// <summary>
        /// For tests: the engine and the device stand-ins back to their start, then the program
        /// started as Main starts it, then frames run until done() holds (at most maxFrames).
        /// Settings (persistentDataPath, the host map: see PointHostsAt) are the caller's.
        /// </summary>
        public static GameObject Launch(Func<bool> done, int maxFrames)
        {
            EngineLoop.Reset();
            StandIns.ResetAll();
            GameObject loading = Start();
            RunUntil(done, maxFrames);
            return loading;
        }

        /// <summary>
        /// For tests: runs frames until done() holds or maxFrames have run, giving the network a
        /// moment between frames; true when done() held.
        /// </summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !EngineLoop.QuitRequested; i++)
            {
                if (done != null && done())
                {
                    return true;
                }
                EngineLoop.Tick(FrameTime);
                Thread.Sleep(2);
            }
            return done != null && done();
        }

        /// <summary>
        /// Points every host of the setting hostMap at the local server on this port.
        /// </summary>
        public static void PointHostsAt(int port)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            using (JsonDocument doc = JsonDocument.Parse(EngineSettings.Get("hostMap", "{}")))
            {
                foreach (JsonProperty host in doc.RootElement.EnumerateObject())
                {
                    UriBuilder target = new UriBuilder(host.Value.GetString());
                    target.Port = port;
                    map[host.Name] = target.Uri.AbsoluteUri.TrimEnd('/');
                }
            }
            EngineSettings.Set("hostMap", JsonSerializer.Serialize(map));
        }
    }
}
