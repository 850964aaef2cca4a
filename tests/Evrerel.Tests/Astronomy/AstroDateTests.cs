/*
 * Checks AstroDate's conversions from calendar dates to Julian dates and back, across the Julian
 * and Gregorian calendars and a negative year. It also checks the weekday numbering, the steps
 * between UTC, TAI and TDB with leap seconds, and the month carrying of
 * TimeUtils.AddRoundInterval. Each test builds its own values from fixed numbers, so the tests
 * share no state and can run in any order.
 */
using System;
using Evrerel.Astronomy;
using Xunit;

namespace Evrerel.Tests.Astronomy
{
    public class AstroDateTests
    {
        [Theory]
        [InlineData(2000, 1, 1, 12, 2451545.0)]
        [InlineData(1957, 10, 4, 19, 2436116.291667)] // Meeus 7.a: 1957 October 4.81 is 2436116.31
        [InlineData(333, 1, 27, 12, 1842713.0)] // Julian calendar
        [InlineData(1582, 10, 15, 0, 2299160.5)] // first Gregorian day
        [InlineData(-1000, 7, 12, 12, 1356001.0)]
        public void CalendarDateToJulianDateAndBack(int year, int month, int day, int hour, double jd)
        {
            // Julian days begin at noon, so 1957-10-04 00:00 is 2436115.5, and 19 h adds 19/24 =
            // 0.791667, which gives 2436116.291667. Five decimals of a day is a tolerance of under
            // a second.
            Assert.Equal(jd, (double)new AstroDate(year, month, day, hour, 0, 0), 5);
            var back = new AstroDate(jd);
            // The return trip compares only year, month, day and hour, so minutes and seconds left
            // by rounding are not checked.
            Assert.Equal(new[] { year, month, day, hour }, new[] { back.year, back.month, back.day, back.hour });
        }

        [Fact]
        public void WeekDayCountsFromSunday()
        {
            Assert.Equal(6, new AstroDate(2451545.0).wday); // 2000-01-01, a Saturday
            Assert.Equal(0, new AstroDate(2451546.0).wday); // 2000-01-02, a Sunday
        }

        [Fact]
        public void TimeScalesAddLeapSecondsAndTheTtOffset()
        {
            // 2000-01-01 12:00 UTC: TAI - UTC is 32 s, TT - TAI 32.184 s; TDB - TT stays under 2 ms.
            var utc = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            double tdb = AstroDate.UTCtoTDB(utc);
            Assert.Equal(64.184, AstroDate.daysToSecs(tdb - 2451545.0), 2);
            // The same instant is entered two ways, as a DateTime through UTCtoTDB and as a Julian
            // date through JDtoTBD. Both must come out 32 + 32.184 = 64.184 s later, and two
            // decimals leave room for the TDB - TT term.
            Assert.Equal(64.184, AstroDate.daysToSecs(AstroDate.JDtoTBD(2451545.0) - 2451545.0), 2);
            var back = AstroDate.TDBtoUTC(tdb);
            Assert.Equal(new[] { 2000, 1, 1, 12, 0 }, new[] { back.year, back.month, back.day, back.hour, back.minute });
            // The seconds come back to zero within a millisecond, so TDBtoUTC removes the same
            // 64.184 s that UTCtoTDB added.
            Assert.Equal(0, back.seconds, 3);
        }

        [Fact]
        public void LeapSecondReadsAsSixty()
        {
            // 2008-12-31 23:59:60 UTC is TAI 2009-01-01 00:00:33, when TAI - UTC went from 33 to 34 s.
            double tai = 2454832.5 + AstroDate.secsToDays(33.5);
            var date = AstroDate.TAItoUTC(tai);
            Assert.Equal(new[] { 2008, 12, 31, 23, 59 }, new[] { date.year, date.month, date.day, date.hour, date.minute });
            // Half a second into the leap second reads as 60.5 and is not carried into the next
            // minute or day.
            Assert.Equal(60.5, date.seconds, 3);
        }

        [Fact]
        public void AddRoundIntervalCarriesMonthsIntoYears()
        {
            double jd = (double)new AstroDate(2020, 11, 15);
            // 11 + 3 = 14 passes December, so the month wraps to 2 and the year becomes 2021,
            // while the day stays the 15th. The second call with -13 must land on 2020-10-15, as
            // asserted below.
            var date = new AstroDate(TimeUtils.AddRoundInterval(jd, 0, 3));
            Assert.Equal(new[] { 2021, 2, 15 }, new[] { date.year, date.month, date.day });
            date = new AstroDate(TimeUtils.AddRoundInterval(jd, 1, -13));
            Assert.Equal(new[] { 2020, 10, 15 }, new[] { date.year, date.month, date.day });
        }
    }
}
