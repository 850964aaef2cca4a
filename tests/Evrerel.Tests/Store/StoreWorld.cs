using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Evrerel.StarWalk;
using EvrerelServer;
using UnityEngine;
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
            foreach (var name in new[] { "StoreProvider._instance", "Evrerel.BillingSystem.Billing._instance", "TuneStore._storeInitialized",
                "LimitedTimeOfferEngine._instance", "Evrerel.StarWalk.LimitedTimeOfferLayoutProvider.instance", "Evrerel.StarWalk.AccountManager.instance",
                "SWKVideosProvider._instance", "SWKVideosManager._instance", "RemoteFileLoader.RemoteFileAdded",
                "StoreProvider.OnSomethingChanged", "StoreProvider.OnHiddenItemRestored", "Utils.persistentDataPathAndroid", "Utils.otherPersistentDataPathAndroid" })
            {
                int dot = name.LastIndexOf('.');
                var field = typeof(StoreProvider).Assembly.GetType(name.Substring(0, dot)).GetField(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : field.FieldType == typeof(string) ? string.Empty : null);
            }
        }

        public string ServerUrl { get { return m_Server.BaseUrl; } }

        /// <summary>
        /// The offer's start as the program makes it where it starts its services.
        /// </summary>
        public static LimitedTimeOfferEngine StartOffer()
        {
            LimitedTimeOfferLayoutProvider.Instance.Init(AppIdentifier.ApplicationIdentifier, OfferServer);
            return LimitedTimeOfferEngine.Init(AppIdentifier.ApplicationIdentifier, OfferServer, () => true,
                () => !StoreProvider.Instance.ItemBought(StoreStrings.UnlockAndSkypackStoreID),
                id => StoreProvider.Instance.GetStoreEntryByInAppID(id).PerformBasicAction(),
                id => { var e = StoreProvider.Instance.GetStoreEntryByInAppID(id); return e != null && e.SellPriceAvailable ? e.SellPrice : null; });
        }

        public const string OfferServer = "http://couchdb.example/evrerel-offers";

        /// <summary>
        /// The account's start as the program makes it where it starts its services.
        /// </summary>
        public static AccountManager StartAccount()
        {
            return AccountManager.Init(AppIdentifier.ApplicationIdentifier, AccountServer, "evrerel");
        }

        public const string AccountServer = "http://www.company.example";

        /// <summary>
        /// Runs frames until the condition holds; fails after a few seconds of real time.
        /// </summary>
        public void RunUntil(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 8000, "Timed out waiting for " + what);
                EngineLoop.Tick(1f / 30f);
                Thread.Sleep(2);
            }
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
