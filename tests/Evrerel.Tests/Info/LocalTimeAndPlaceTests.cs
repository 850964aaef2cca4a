using System;
using System.Linq;
using Evrerel.LocationService;
using Evrerel.Service;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Info
{
    /// <summary>
    /// Times shown in the phone's zone, a day without rise and set, and Sky Live's place
    /// on a start from its shortcut.
    /// </summary>
    public class LocalTimeAndPlaceTests : Sky.SkyFixture
    {
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        static string Figure(SkyObject obj, string key)
        {
            var info = (IInfoObject)obj;
            var data = Resources.Load("Data/Info/" + info.GetFiguresKind()) as InfoFigureData;
            data.UpdateObjectData(info, SkyCore.navigator, false, false);
            return data.Values[Array.IndexOf(data.Keys, key)];
        }

        static InfoPanel SkyLiveRow(string name)
        {
            var panel = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Interface/Skylive/Skylive"))).GetComponent<SkyliveScript>();
            panel.Open();
            Player.Program.RunUntil(null, 30);
            return panel.GetComponentsInChildren<InfoPanel>().First(p => p.planetName == name);
        }

        [Fact]
        public void RiseTimesShowInThePhonesTimeZone()
        {
            // The phone's zone is UT+9; the process reads TZ afresh once its cached zone is cleared.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                OpenSky(Feb25 + 0.5);
                var mars = Find("Mars");
                Assert.Equal(9f, TimeUtils.LocalZoneHour(JD));
                double rise = mars.GetTodayRiseTime(JD, SkyCore.navigator);
                Assert.Equal(TimeUtils.JDToUTC(rise).AddHours(9).ToString("t"), Figure(mars, "RISE"));
                rise = mars.GetNextAppearance(SkyCore.navigator, JD, JD + 1).rise;
                Assert.Equal(TimeUtils.JDToUTC(rise).AddHours(9).ToString("t"), SkyLiveRow("Mars").infoValue[0].Text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void InThePolarNightTheSunHasNeitherRiseNorSet()
        {
            // Tromsø on the 2024 December solstice: the Sun stays below the horizon all day.
            OpenSky(2460665.5 + 0.5, 69.65, 18.96);
            var sun = Find("Sun");
            Assert.Equal("-", Figure(sun, "RISE"));
            Assert.Equal("-", Figure(sun, "SET"));
        }

        [Fact]
        public void SkyLiveFromItsShortcutUsesTheSavedPlace()
        {
            // The last run: Tokyo picked in the city list, and the settings saved.
            OpenSky();
            var observer = SkyCore.navigator.GetObserver();
            var tokyo = ObjectsDB.GetLocation(17);
            tokyo.type = Location.Type.User;
            observer.CurrentLocation = tokyo;
            States.isHere = false;
            States.Save();
            PlayerPrefs.SetInt("ShowTutorialRED", 0);
            EngineLoop.Quit();

            // A new process, started by the Sky Live shortcut.
            observer.CurrentLocation = new Location(0, 0, 0, Location.Type.Default);
            Player.Program.Launch(null, 0);
            typeof(ExternalActivity).GetMethod("OnShortcutHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { "{\"type\": \"" + Application.identifier + ".openskylive\"}" });
            SkyliveScript panel = null;
            Assert.True(Player.Program.RunUntil(() => (panel = UnityEngine.Object.FindObjectOfType<SkyliveScript>()) != null && panel.IsOpened, 300));
            Assert.Equal("Tokyo", observer.CurrentLocation.Name);
            var sun = panel.GetComponentsInChildren<InfoPanel>().First(p => p.planetName == "Sun");
            Assert.Equal(FormatUtils.FormatTime(Find("Sun").GetNextAppearance(SkyCore.navigator, panel.JD, panel.JD + 1).rise), sun.infoValue[0].Text);
        }
    }
}
