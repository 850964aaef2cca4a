/*
 * Converts between System.DateTime and Julian dates, held as day counts whose days start at noon,
 * and derives the current time, local dates, start-of-day values and calendar-aligned intervals.
 * UTCtoJD and JDToUTC do the calendar arithmetic, and JDToUTC falls back to the AstroDate-based
 * UtcTime when its result cannot form a DateTime. Local helpers go from JD to a UTC DateTime and
 * then add TimeZoneInfo.Local's offset for that instant.
 */
using System;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel
{
	public static class TimeUtils
	{
		public const int DAY_SEC = 86400;
		
		public static double GetNowJD ()
		{
			return UTCtoJD (DateTime.UtcNow);
		}

		public static double GetNowJD_Old ()
		{
			return AstroDate.UTCtoTDB (DateTime.UtcNow);
		}

		/// <summary>
		/// StartOfDay removes the local hours, minutes and seconds, so the difference is the local
		/// time of day; 0.604 of a day × 24 truncates to 14.
		/// </summary>
		public static int GetNowHour ()
		{
			double st = GetNowJD ();
			return (int)((st - StartOfDay (st)) * 24);
		}

		/// <summary>
		/// The month is normalised after adding. For month 11 plus 3: sumMonth 13, remainder 1,
		/// rema 2, year += (14 − 2) / 12 = 1, month 2.
		/// </summary>
		public static double AddRoundInterval (double jd, int years, int months)
		{
			var date = new AstroDate (jd);

			date.year += years;
			date.month += months;

			int sumMonth = date.month - 1;
			int remaind = sumMonth.Remainder (12);

			int rema = remaind + 1;

			date.year += (date.month - rema) / 12;
			date.month = rema;

			return (double) date;
		}

	    public static DateTime UtcTime(double JD)
	    {
	        var utcTime = AstroDate.TDBtoUTC(JD);

            // Months list:
            // http://www.enchantedlearning.com/themes/months.shtml
            // Days list:
            // https://en.wikibooks.org/wiki/Calendars_of_the_World/List_of_Year_1001_Dates
            // Number of days in each month:
            // en.wikipedia.org/wiki/Sexagesimal#Applications

            // Leap years are every year that is evenly divisible by four unless evenly divisible by 100, 
            // unless evenly divisible by 400.
            if (utcTime.year < 1)
            {
                // Year 0 becomes 4 and a negative year −n becomes n, so DateTime gets a year it
                // accepts.
                utcTime.year = utcTime.year == 0 ? 4 : -utcTime.year;
                // Another note about Leap year system in Gregorian
                // en.wikipedia.org/wiki/Leap_year#Gregorian_calendar

                if (utcTime.day == 29 && utcTime.month == 2 && utcTime.year % 100 == 0 && utcTime.year % 400 != 0)
                    { utcTime.day = 1; utcTime.month = 3; }
            }

            // Fractional seconds are truncated.
            return new DateTime(utcTime.year, utcTime.month, utcTime.day, utcTime.hour, utcTime.minute, (int)utcTime.seconds, DateTimeKind.Utc);
        }

	    /// <summary>
	    /// Worked case 2000-01-01 12:00: a = 1999, c = 14, jd = 730134 + 428 + 1 + 1720995 =
	    /// 2451558; the Gregorian step adds 2 − 19 + 4, giving 2451545, and the noon hour adds
	    /// nothing, so the result is 2451545.0.
	    /// </summary>
	    public static double UTCtoJD(DateTime utc)
	    {
	        // Via
	        // http://scienceworld.wolfram.com/astronomy/JulianDate.html

	        double a, b, c;
	        double y = utc.Year;
	        double m = utc.Month;
	        double d = utc.Day;
	        double h = utc.Hour;
	        double mi = utc.Minute;
	        double s = utc.Second;
	        double ms = utc.Millisecond;

	        if ((y == 0)) { Debug.LogError("There is no year 0 in the Julian system!"); return 0; }
	        if (y == 1582 && m == 10 && d > 4 && d < 15) { Debug.LogError("The dates 5 through 14 October, 1582, do not exist in the Gregorian system!"); return 0; }

	        // January and February count as months 13 and 14 of the previous year, so the leap day
	        // falls at the end of the counted year.
	        if (m > 2)
	        {
	            a = y;
	            c = m + 1;

	        }
	        else
	        {
	            a = y - 1;
	            c = m + 13;
	        }

	        double jd = System.Math.Floor(System.Math.Floor(365.25 * a) + System.Math.Floor(30.6001 * c) + d + 1720995);
	        int IGRegor = 588829;

	        // Check for Gregorian changeover
	        if (d + 31 * (m + 12 * y) >= IGRegor)
	        {
	            b = System.Math.Floor(0.01 * a);
	            jd = jd + 2 - b + System.Math.Floor(0.25 * b);
	        }

	        // Julian days start at noon. At hour 6 this gives −0.25, which becomes 0.75 of the
	        // previous Julian day.
	        double day = (h / 24.0) - 0.5;

	        if (day < 0)
	        {
	            day = day + 1;
	            jd = jd - 1;
	        }

	        double frac = day + (mi + s / 60.0 + ms / 1000.0 / 60.0) / 60.0 / 24.0;

	        double jdFrac = jd + frac;

	        return jdFrac;
	    }

	    /// <summary>
	    /// Reverses UTCtoJD. For 2451545.0: a = 2451558, b = 2453082, c = 6715, d = 2452653, e =
	    /// 14, giving day 1, month 13 → 1, year 2000 and hour 12.
	    /// </summary>
	    public static DateTime JDToUTC(double jd)
	    {
	        // Via
	        // http://scienceworld.wolfram.com/astronomy/JulianDate.html

	        DateTime date;
	        try
	        {
	            double f, a, b, c, d, e;

	            double z = System.Math.Floor(jd);
	            double p = jd - z;

	            int IGRegor = 2299161;

	            // Test whether to change to gergorian format
	            if (z >= IGRegor)
	            {
	                double r1 = System.Math.Floor((z - 1867216 - .25) / 36524.25);
	                a = z + 1 + r1 - System.Math.Floor(0.25 * r1);
	            }
	            else
	            {
	                a = z;
	            }

	            // Shifts the noon-based fraction to a midnight-based one, carrying into the next
	            // day when it reaches 1.
	            double jp = p + 0.5;

	            if (jp >= 1)
	            {
	                jp = jp - 1;
	                a++;
	            }

	            b = a + 1524;
	            c = System.Math.Floor(6680.0 + ((b - 2439870) - 122.1) / 365.25);
	            d = System.Math.Floor(c * 365.25);
	            e = System.Math.Floor((b - d) / 30.6001);

	            int day = (int)System.Math.Floor(b - d - System.Math.Floor(e * 30.6001));

	            int month = (int)System.Math.Floor(e - 1);
	            if (month > 12)
	            {
	                month = month - 12;
	            }

	            int year = (int)(System.Math.Floor(c - 4715));
	            if (month > 2)
	            {
	                year--;
	            }
	            if (year <= 0)
	            {
	                year--;
	            }


	            // Apply patch for leap year after year 1000
	            // en.wikipedia.org/wiki/Leap_year#Gregorian_calendar
	            if (day == 29 && month == 2 && year % 100 == 0 && year % 400 != 0)
	            {
	                day = 1;
	                month = 3;
	            }

	            int hour = (int)(System.Math.Floor(jp * 24));
	            int min = (int)(System.Math.Floor((jp * 24 - hour) * 60));

	            double sec = (((jp * 24 - hour) * 60) - min) * 60;

	            int s = (int)System.Math.Floor(sec);
	            int ms = (int)System.Math.Floor(sec - s);

	            date = new DateTime(year, month, day, hour, min, s, ms, DateTimeKind.Utc);

	            sec = sec - s;

	            // Rounds to the nearest second: a leftover above half a second adds one.
	            if (sec > 0.5)
	            {
	                s++;
	                date = date.AddSeconds(1);
	            }
	        }
	        catch (Exception) // Not clear if above calc is an exact replication of C# DateTime, but fallback to C# works !
	        {
	            date = UtcTime(jd);
	        }

	        return date;
	    }



		/// <summary> Calculate beginning of the day date.  </summary>
		/// <param name="JD">JD datetime in TD scale.</param>
		/// <param name="timeShift"> Time zone shift in TD scale.</param>
		/// <returns> Return beginning of the day date. </returns>
		public static double StartOfDay(double JD, double timeShift)
		{
			// Fraction of the civil day, midnight-based, in the range [0, 1).
			double remainder = JD + 0.5 - System.Math.Floor(JD + 0.5);

			// Set to ±1 when shifting by timeShift crosses into the previous or next civil day. At
			// remainder 0.75 with timeShift 0.3, nextSpan is 0.25 − 0.3 < 0, so sign becomes 1.
			double sign = 0;
			if (remainder < 0.5)
			{
				if (remainder + timeShift < 0)
					sign = -1;
			}
			else
			{
				double nextSpan = 1 - remainder;
				if (nextSpan - timeShift < 0)
					sign = 1;
			}

			// Midnight UTC of that day. For JD 2451545.25 with timeShift 0.3, this is 2451544.5 −
			// 0.3 + 1 = 2451545.2.
			double JDStart = System.Math.Floor(JD + 0.5) - 0.5;
			JDStart = JDStart - timeShift + sign; // Add time shift for 00:00

			return JDStart;
		}


		public static DateTime LocalDate(double JD)
		{
		    var date = JDToUTC(JD);
		    date = date.AddHours(LocalZoneHour(JD));
		    return date;
		}


		public static DateTime LocalDate_Old(double JD)
		{
			var date = UtcTime(JD);
			date = date.AddHours(LocalZoneHour(JD));
			return date;
		}



		/// <summary>
		/// Subtracts the local clock time from JD; sub-second parts are left in the result.
		/// </summary>
		public static double StartOfDay(double JD)
		{
			var date = LocalDate(JD);

		    return JD - (date.Hour / 24.0) - (date.Minute / 24.0 / 60.0) - (date.Second / 24.0 / 60.0 / 60.0);
		}

		public static double StartOfToday()
		{
			return StartOfDay(TimeUtils.GetNowJD());
		}

		/// <summary>
		/// Offset at that UTC instant, so daylight saving is included; +05:30 gives 5.5 and −03:30
		/// gives −3.5.
		/// </summary>
		public static float LocalZoneHour(double JD)
		{
			var date = JDToUTC(JD);

			System.TimeSpan offset = System.TimeZoneInfo.Local.GetUtcOffset(date);

			return offset.Hours + (offset.Minutes / 60f);
		}
	}
}
