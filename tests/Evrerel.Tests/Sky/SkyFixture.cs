using System;
using System.Reflection;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// The player started, its Sky scene opened, and the sky's registry read anew from the shipped
    /// database (built in this test's persistent folder).
    /// </summary>
    public class SkyFixture : Start.StartFixture
    {
        // The place of the player's settings (Greenwich).
        protected const double Latitude = 51.4779, Longitude = -0.0015;

        public SkyFixture()
        {
            // The program's loader queue lives for the process: a load that the last test's engine
            // reset cut short (its completion dropped with the Dispatcher) would hold it for good.
            typeof(LodResourceLoader).GetField("mainLoader", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new LodResourceLoader());
            // So does its cache, which would hand this test the last engine's meshes and materials.
            var cache = typeof(LodResourceCache).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var name in new[] { "idToObjRefCount", "objToTid" })
                ((System.Collections.IDictionary)cache.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cache)).Clear();
            ObjectsDB.Close();
            Objects.Reset();
            TimeManager.Instance = null;
            SkyCore.solar = null;
            SkyCore.skyViewer = null;
            SkyCoreBase.Viewer = null;
            SkyCoreBase.Selection = null;
            // The store of this test's folder (the scene's gates read its item states), and the
            // surfaces' views loaded anew in this test's engine.
            foreach (var name in new[] { "StoreProvider._instance", "Evrerel.BillingSystem.Billing._instance", "TuneStore._storeInitialized",
                "RemoteFileLoader.RemoteFileAdded", "StoreProvider.OnSomethingChanged", "StoreProvider.OnHiddenItemRestored",
                "Utils.persistentDataPathAndroid", "Utils.otherPersistentDataPathAndroid", "Evrerel.Sky.SurfaceLoader.instance" })
            {
                int dot = name.LastIndexOf('.');
                var field = typeof(StoreProvider).Assembly.GetType(name.Substring(0, dot)).GetField(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : field.FieldType == typeof(string) ? string.Empty : null);
            }
        }

        /// <summary>
        /// Opens the Sky scene for the observer at the place, in the time manager's now mode or at
        /// jd, and runs one frame of it.
        /// </summary>
        protected void OpenSky(double jd = 0, double latitude = Latitude, double longitude = Longitude)
        {
            // The device stands there too: the start moves the observer to its fix.
            EngineSettings.Set("latitude", latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            EngineSettings.Set("longitude", longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Player.Program.Launch(null, 1);
            // The frame rate RunApplication sets on a phone.
            Application.targetFrameRate = 60;
            SkyCore.navigator.GetObserver().CurrentLocation = new Location(latitude, longitude, 46, Location.Type.GPS);
            if (jd != 0)
                StarWalkTimeManager.Instance.JD = jd;
            StarWalkTimeManager.Instance.NowMode = jd == 0;
            // The first start's tutorial seen, so that no screen lies over the sky.
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            PlayerPrefs.SetInt("ShowTutorialCustom", 0);
            SceneManager.LoadScene("Sky");
            Assert.True(Player.Program.RunUntil(() => SkyCore.solar != null, 5));
            Player.Program.RunUntil(null, 1);
        }

        protected static SkyObject Find(string tag)
        {
            return Objects.Instance.SkyObjectByTag(tag);
        }

        protected static double JD
        {
            get { return TimeManager.Instance.JD; }
        }

        protected static void AssertAngle(double expected, double actual, double tolerance, string what)
        {
            double diff = Math.Abs(MathEx.Remainder(actual - expected + 180, 360) - 180);
            Assert.True(diff <= tolerance, string.Format("{0}: expected {1}, got {2}", what, expected, actual));
        }

        protected static double Hours(double h, double m, double s)
        {
            return h + m / 60 + s / 3600;
        }
    }
}
