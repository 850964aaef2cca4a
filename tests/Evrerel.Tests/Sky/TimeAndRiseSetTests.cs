using System;
using Evrerel.LocationService;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// The time managers as the Sky scene runs them; rise, set, culmination and transit
    /// against Meeus' Example 15.a and Moshier's ephemeris program (aa 5.6).
    /// </summary>
    public class TimeAndRiseSetTests : SkyFixture
    {
        const double Minute = 1.0 / 1440;

        [Fact]
        public void TimeRunsNowOrAtASpeedWithinItsLimitsAndMovesTheSky()
        {
            OpenSky();
            var time = StarWalkTimeManager.Instance;
            Assert.InRange((JD - TimeUtils.GetNowJD()) * 86400, -2, 2);

            // Half a day a second leaves the now mode and runs on smoothly (the filter lags at first).
            double start = JD;
            time.JDspeed = 0.5;
            Player.Program.RunUntil(null, 30);
            Assert.False(time.NowMode);
            Assert.InRange(JD - start, 0.4, 0.5);

            // Six hours later the Sun stands a quarter of a day further on its way across the sky,
            // and a quarter of a degree further along the ecliptic.
            time.JDspeed = 0;
            var sun = Find("Sun");
            var before = sun.direction;
            var horizontal = Horizontal(sun);
            time.JD = JD + 0.25;
            Player.Program.RunUntil(null, 1);
            Assert.InRange(Vector3D.Angle(horizontal, Horizontal(sun)) * MathEx.rad2deg, 45, 91);
            Assert.InRange(Vector3D.Angle(before, sun.direction) * MathEx.rad2deg, 0.2, 0.3);

            // Within a day of now, a fast run stops at the limit with its speed gone.
            time.SetLimitations(1, 0);
            time.JDspeed = 10;
            Player.Program.RunUntil(null, 30);
            Assert.Equal(time.MaxJD, JD);
            Assert.Equal(0, time.JDspeed);

            SkyCore.SetTimeIsNow();
            Player.Program.RunUntil(null, 1);
            Assert.InRange((JD - TimeUtils.GetNowJD()) * 86400, -2, 2);
        }

        static Vector3D Horizontal(SkyObject obj)
        {
            return MathEx.LonLatDegToDecart(obj.GetAzimuth(JD, SkyCore.navigator), obj.GetAltitude(JD, SkyCore.navigator));
        }

        [Fact]
        public void PlainTimeManagerKeepsItsJDWithinTheCalendarItKnows()
        {
            var time = new TimeManager();
            time.JD = TimeManager.ToJD - 1;
            time.JDspeed = 1e6;
            EngineLoop.Tick(1);
            Assert.Equal(TimeManager.ToJD, time.Update());
            time.JDspeed = -1e9;
            Assert.Equal(TimeManager.FromJD, time.Update());
            time.NowMode = true;
            Assert.InRange(time.Update() - TimeUtils.GetNowJD(), -1e-4, 1e-4);
        }

        [Fact]
        public void RiseSetCulminationAndTransitMatchTheAlmanac()
        {
            // Meeus Example 15.a: Venus at Boston on 1988 March 20 rises at 12h25m, transits at
            // 19h41m and sets at 2h55m UT on the 21st.
            OpenSky(2447241.0, 42.3333, -71.0833);
            var nav = SkyCore.navigator;
            var venus = Find("Venus");
            double march20 = 2447240.5;
            var appearance = venus.GetNextAppearance(nav, march20 + 0.25, march20 + 1.25);
            Assert.InRange(appearance.rise, march20 + Hours(12, 25, 0) / 24 - 3 * Minute, march20 + Hours(12, 25, 0) / 24 + 3 * Minute);
            Assert.InRange(appearance.max, march20 + Hours(19, 41, 0) / 24 - 3 * Minute, march20 + Hours(19, 41, 0) / 24 + 3 * Minute);
            Assert.InRange(appearance.set, march20 + 1 + Hours(2, 55, 0) / 24 - 3 * Minute, march20 + 1 + Hours(2, 55, 0) / 24 + 3 * Minute);
            double transit = venus.GetTransitTime(nav, -71.0833, march20, march20 + 1);
            Assert.InRange(transit, march20 + Hours(19, 41, 0) / 24 - 3 * Minute, march20 + Hours(19, 41, 0) / 24 + 3 * Minute);

            // Greenwich, 2023 February 25 (aa): the Sun rises 6h54m20s, transits 12h13m03s and
            // sets 17h32m38s; the Moon rises 8h56m50s and sets 0h40m02s on the 26th.
            nav.GetObserver().CurrentLocation = new Location(Latitude, Longitude, 46, Location.Type.GPS);
            double feb25 = 2460000.5;
            var sun = Find("Sun").GetNextAppearance(nav, feb25, feb25 + 1);
            Assert.InRange(sun.rise, feb25 + Hours(6, 54, 20) / 24 - 2 * Minute, feb25 + Hours(6, 54, 20) / 24 + 2 * Minute);
            Assert.InRange(sun.max, feb25 + Hours(12, 13, 3) / 24 - 2 * Minute, feb25 + Hours(12, 13, 3) / 24 + 2 * Minute);
            Assert.InRange(sun.set, feb25 + Hours(17, 32, 38) / 24 - 2 * Minute, feb25 + Hours(17, 32, 38) / 24 + 2 * Minute);
            var moon = Find("Moon").GetNextAppearance(nav, feb25 + 0.2, feb25 + 1.2);
            Assert.InRange(moon.rise, feb25 + Hours(8, 56, 50) / 24 - 2 * Minute, feb25 + Hours(8, 56, 50) / 24 + 2 * Minute);
            Assert.InRange(moon.set, feb25 + 1 + Hours(0, 40, 2) / 24 - 2 * Minute, feb25 + 1 + Hours(0, 40, 2) / 24 + 2 * Minute);
        }

        [Fact]
        public void AtSunriseTheSunsSizeAndRefractionLiftItToTheHorizonAndStarsGetNoCorrection()
        {
            OpenSky(2460000.5 + Hours(6, 54, 20) / 24);
            var nav = SkyCore.navigator;
            var sun = Find("Sun");
            Assert.InRange(sun.GetAltitude(JD, nav), -0.95, -0.75);
            Assert.InRange(sun.GetRiseSetCorrection(JD, nav), 0.75, 0.95);
            Assert.InRange(sun.GetCorrectedAltitude(JD, nav), -0.1, 0.1);
            var sirius = Find("hip32349");
            Assert.Equal(0, sirius.GetRiseSetCorrection(JD, nav));
            Assert.Equal(sirius.GetAltitude(JD, nav), sirius.GetCorrectedAltitude(JD, nav));
        }

        [Fact]
        public void ObjectsThatNeverSetOrNeverRiseHaveNoAppearance()
        {
            OpenSky(2460000.5);
            var nav = SkyCore.navigator;
            foreach (var tag in new[] { "hip54061", "hip30438" })   // Dubhe, always up; Canopus, never up
            {
                var star = Find(tag);
                var appearance = star.GetNextAppearance(nav, JD, JD + 1);
                Assert.Equal(0, appearance.rise);
                Assert.Equal(0, appearance.set);
                Assert.Equal(0, star.NextCrossZeroTime(nav, JD, JD + 1));
                Assert.Equal(0, star.GetTodayRiseTime(JD, nav));
            }
            Assert.True(Find("hip54061").GetAltitude(JD, nav) > 0 && Find("hip30438").GetAltitude(JD, nav) < 0);
        }
    }
}
