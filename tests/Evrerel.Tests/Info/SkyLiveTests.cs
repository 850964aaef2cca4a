using System;
using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Info
{
    /// <summary>
    /// The Sky Live panel for a day (rise, set and day length of the planets, the Sun and the
    /// Moon; previous and next day; the moon strip), against the almanac.
    /// </summary>
    public class SkyLiveTests : Sky.SkyFixture
    {
        const double Minute = 1.0 / 1440;
        const double Feb25 = 2460000.5;   // 2023 February 25, 0h UT

        static string[] Texts(Component c)
        {
            return c.GetComponentsInChildren<SpriteText>(true).Select(x => x.Text).ToArray();
        }

        static void AssertTime(double expected, string shown)
        {
            Assert.Contains(shown, new[] { -1, 0, 1 }.Select(m => FormatUtils.FormatTime(expected + m * Minute)));
        }

        [Fact]
        public void ThePanelShowsTheDaysRiseAndSetAndMovesADayWithItsMoonStrip()
        {
            OpenSky(Feb25);
            var panel = OpenPanel();
            var info = panel.GetComponentsInChildren<InfoPanel>().ToDictionary(p => p.planetName);
            Assert.Equal(new[] { "Venus", "Mars", "Jupiter", "Saturn", "Sun", "Moon" }.OrderBy(x => x), info.Keys.OrderBy(x => x));

            // Greenwich, 2023 February 25 (aa): the Sun rises 6h54m20s and sets 17h32m38s, 10h38m
            // of day; the Moon rises 8h56m50s and sets 0h40m02s on the 26th.
            var sun = info["Sun"].infoValue;
            AssertTime(Feb25 + (6 + 54 / 60.0 + 20 / 3600.0) / 24, sun[0].Text);
            Assert.Contains(sun[1].Text, new[] { "10:37", "10:38", "10:39" });
            AssertTime(Feb25 + (17 + 32 / 60.0 + 38 / 3600.0) / 24, sun[2].Text);
            AssertTime(Feb25 + (8 + 56 / 60.0 + 50 / 3600.0) / 24, info["Moon"].infoValue[0].Text);
            AssertTime(Feb25 + 1 + (0 + 40 / 60.0 + 2 / 3600.0) / 24, info["Moon"].infoValue[1].Text);
            foreach (var planet in new[] { "Venus", "Mars", "Jupiter", "Saturn" })
            {
                var appearance = Find(planet).GetNextAppearance(SkyCore.navigator, Feb25, Feb25 + 1);
                Assert.Equal(FormatUtils.FormatTime(appearance.rise), info[planet].infoValue[0].Text);
                Assert.Equal(FormatUtils.FormatTime(appearance.set), info[planet].infoValue[1].Text);
            }

            // The moon strip: first quarter on 2023 February 27 at 8h06m UT.
            var roll = panel.transform.Find("MoonRoll").GetComponent<MoonRoll>();
            var feb27 = Texts(roll.GetItem(3));
            Assert.Equal("2023.02.27", feb27[0]);
            Assert.StartsWith("First Quarter (5", feb27[1]);
            Assert.StartsWith("Waxing Crescent", Texts(roll.GetItem(1))[1]);

            // Next day: the date, the rows and the strip move on by a day.
            var next = panel.GetComponentsInChildren<Button>().First(b => b.name == "NextButton");
            next.OnButtonClick(next);
            Player.Program.RunUntil(null, 30);
            Assert.Equal(Feb25 + 1, panel.JD, 6);
            Assert.Equal("2023.02.26", panel.transform.Find("DayPicker/date").GetComponent<SpriteText>().Text);
            Assert.Equal(FormatUtils.FormatTime(Find("Sun").GetNextAppearance(SkyCore.navigator, Feb25 + 1, Feb25 + 2).rise), sun[0].Text);
            Assert.InRange(roll.scrollPosition, 0.9, 1.1);
            var prev = panel.GetComponentsInChildren<Button>().First(b => b.name == "PrevButton");
            prev.OnButtonClick(prev);
            prev.OnButtonClick(prev);
            Player.Program.RunUntil(null, 30);
            Assert.Equal(Feb25 - 1, panel.JD, 6);
            Assert.InRange(roll.scrollPosition, -1.1, -0.9);
        }

        static SkyliveScript OpenPanel()
        {
            var panel = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Interface/Skylive/Skylive"))).GetComponent<SkyliveScript>();
            panel.Open();
            Player.Program.RunUntil(null, 30);
            return panel;
        }

        [Fact]
        public void InTheMidnightSunTheSunHasNoRiseNoSetAndNoDayLength()
        {
            // Tromsø on the 2024 June solstice: the Sun stays up all day.
            double june21 = 2460482.5;
            OpenSky(june21, 69.65, 18.96);
            var sun = OpenPanel().GetComponentsInChildren<InfoPanel>().First(p => p.planetName == "Sun").infoValue;
            Assert.Equal(new[] { "-", "-", "-" }, sun.Take(3).Select(v => v.Text));
        }

        [Fact]
        public void TheMoonsPhaseAtTransitFollowsTheAlmanac()
        {
            OpenSky(2460409.5);
            var moon = (SolarObject)Find("Moon");
            Func<double, double> phase = jd => moon.GetPhaseAngleAtTransitTime(Objects.sun, jd, SkyCore.navigator) * MathEx.rad2deg;
            // 2024: new Moon April 8, first quarter April 15, full Moon April 23, last quarter May 1.
            Assert.InRange(phase(2460409.5), 165, 195);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460409.5) * MathEx.deg2rad), 0, 0.03);
            Assert.InRange(phase(2460416.5), 75, 105);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460416.5) * MathEx.deg2rad), 0.4, 0.6);
            Assert.InRange(SkyObject.IlluminatedFraction(phase(2460424.5) * MathEx.deg2rad), 0.97, 1);
            // Waning: past 180°, lit on the other side.
            Assert.InRange(phase(2460432.5), 255, 285);
        }

        [Fact]
        public void TheSkyLiveSceneOpensThePanelAndClosingItGoesOnToTheSky()
        {
            Player.Program.Launch(null, 1);
            UnityEngine.SceneManagement.SceneManager.LoadScene("SkyLive");
            Player.Program.RunUntil(null, 1);
            // The scene's root, as the player makes it for the SkyLive scene.
            var root = GameObject.Find("Interface");
            Assert.True(Player.Program.RunUntil(() => root.GetComponentInChildren<SkyliveScript>() != null && root.GetComponentInChildren<SkyliveScript>().IsOpened, 60));
            var panel = root.GetComponentInChildren<SkyliveScript>();
            panel.OnBackButtonPressed();
            Assert.True(Player.Program.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Sky", 60));
        }
    }
}
