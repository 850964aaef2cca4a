/*
 * Tests the limited-time offer engine in a fresh StoreWorld for each test. Each test writes
 * Julian-day prefs for the first launch and the offer start, then waits until the engine would
 * read them, starts it and runs frames. The checks cover the start day, whether the offer is
 * active, the sale price, and the evening reminder notification.
 */
using System;
using System.Linq;
using System.Threading;
using Evrerel;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Store
{
    public class OfferTests : IDisposable
    {
        readonly StoreWorld world = new StoreWorld();

        public void Dispose()
        {
            world.Dispose();
        }

        /// <summary>
        /// Blocks on wall-clock time since startup, so the first test in a process can wait about
        /// ten and a half seconds. Prefs must be saved before this is called, or the engine never
        /// reads them.
        /// </summary>
        LimitedTimeOfferEngine Start()
        {
            // The saved launch and offer days are read once the program has run for ten seconds.
            while (Time.realtimeSinceStartup <= 10.5f)
                Thread.Sleep(100);
            return world.StartOffer();
        }

        static double Now { get { return TimeUtils.GetNowJD(); } }

        static double ZoneShift { get { return TimeUtils.LocalZoneHour(Now) / 24f; } }

        static void Saved(string key, double jd)
        {
            // The "R" format writes the double so that it parses back to the same value, which
            // keeps the saved Julian day exact.
            PlayerPrefs.SetString(key, jd.ToString("R"));
        }

        [Fact]
        public void FirstLaunchSchedulesTheOfferAndItsReminderForTheNextEvening()
        {
            var engine = Start();
            world.Frames(3);

            // Precision 3 compares to a thousandth of a day, roughly 86 seconds.
            Assert.Equal(Now, engine.FirstLaunchJD, 3);
            var reminder = Singleton<NotificationScript>.Instance.ScheduledLocalNotifications
                .Single(n => n.UserInfo != null && n.UserInfo.ContainsKey(LimitedTimeOfferEngine.LimitedTimeOfferIDKey));
            // The reminder fires at 19:00 on the day after first launch: StartOfDay(first + 1)
            // plus 19/24 of a day, converted to UTC, with one second of tolerance.
            Assert.Equal(TimeUtils.JDToUTC(TimeUtils.StartOfDay(engine.FirstLaunchJD + 1) + 19 / 24d), reminder.FireDate, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void OfferStartsOnceItsDayHasComeWithTheSalePrice()
        {
            // A first launch three days ago means the offer's day has already come.
            Saved(LimitedTimeOfferEngine.FirstLaunchJDKey, Now - 3);
            var engine = Start();
            world.RunUntil(() => engine.IsOfferActive, "the offer to start");
            Assert.Equal(Now, engine.StartScheduledOfferJD, 3);
            world.RunUntil(() => engine.SalePrice == "$0.99", "the sale price");
            Assert.True(engine.ShouldShowInterfaceElement("SEARCH"));
            // Once the offer is running, no offer reminder remains scheduled.
            Assert.Empty(Singleton<NotificationScript>.Instance.ScheduledLocalNotifications
                .Where(n => n.UserInfo != null && n.UserInfo.ContainsKey(LimitedTimeOfferEngine.LimitedTimeOfferIDKey)));
        }

        /// <summary>
        /// A pastOneDay of -1/1440 is one minute short of a full day, so the offer is still active;
        /// +1/1440 is one minute past, so it has ended.
        /// </summary>
        [Theory]
        [InlineData(-1 / 1440d, true)]
        [InlineData(1 / 1440d, false)]
        public void OfferLastsOneDayFromItsStart(double pastOneDay, bool active)
        {
            Saved(LimitedTimeOfferEngine.FirstLaunchJDKey, Now - 3);
            // For pastOneDay = 1/1440 the start is saved one day and one minute ago.
            Saved(LimitedTimeOfferEngine.StartScheduledOfferJDKey, Now - 1 - pastOneDay);
            var engine = Start();
            world.Frames(5);
            Assert.Equal(active, engine.IsOfferActive);
        }
    }
}
