using System;
using System.Runtime.InteropServices;

namespace Evrerel.Astronomy
{
	/// <summary>C# representation of AstroTime structure</summary>
	public struct AstroDate
	{
		private const double dTA = 32.184;
		/// <summary>
		/// K is the TDB - TT amplitude in seconds and EB is Earth's orbital eccentricity. M0 is the
		/// mean anomaly at JD 2451545 in radians, and M1 is its rate per second.
		/// </summary>
		private const double K = 0.001657;
		private const double EB = 0.01671;
		private const double M0 = 6.239996;
		private const double M1 = 1.99096871E-07;

		public int year, month, day;
		public int hour, minute;
		public double seconds;
		public int wday, utc_offset;
		public string tzname;

		public AstroDate(int year,
						 int month,
						 int day,
						 int hour,
						 int minute,
						 double seconds)
		{
			this.year = year;
			this.month = month;
			this.day = day;
			this.hour = hour;
			this.minute = minute;
			this.seconds = seconds;
			this.wday = 0;
			this.utc_offset = 0;
			this.tzname = "UTC";
		}

		public AstroDate(int year,
						 int month,
						 int day)
		{
			this.year = year;
			this.month = month;
			this.day = day;
			this.hour = 0;
			this.minute = 0;
			this.seconds = 0.0;
			this.wday = 0;
			this.utc_offset = 0;
			this.tzname = "UTC";
		}

		public AstroDate(DateTime dateTime)
		{
			year = dateTime.Year;
			month = dateTime.Month;
			day = dateTime.Day;
			hour = dateTime.Hour;
			minute = dateTime.Minute;
			// Only millisecond precision is kept. The DateTime's Kind is ignored, so local fields
			// are stored as they are despite tzname "UTC".
			seconds = dateTime.Second + (double)dateTime.Millisecond / 1000;
			wday = 0;
			utc_offset = 0;
			tzname = "UTC";
		}

		/// <summary>
		/// This is the local UTC offset in days, e.g. 0.125 at UTC+3. The leap-second and TDB terms
		/// cancel because both sides use the same date.
		/// </summary>
		public static double JDShiftFromUTCToLocal
		{
			get
			{
				return UTCtoTDB(DateTime.Now) - UTCtoTDB(DateTime.UtcNow);
			}
		}


		/// <summary>Calculates the AstroDate given the Julian Date in parameter.
		/// astro_date->localZone is initialised as 0, please modify this after call!</summary>
		/// <param name="Julian Date">Julian Date in UTC timescale</param>
		/// <returns>AstroDate</returns>
		public AstroDate(double jd, float localZone = 0)
		{
			// Adding 0.5 turns the noon-based JD into a midnight-based day number. wday is 0 on
			// Sunday: JD 2451545 (2000-01-01, a Saturday) gives (2451546) % 7 = 6.
			long I = (long)Math.Floor(jd + localZone / 24.0 + 0.5);
			this.wday = (int)((I + 1) % 7);
			double A;
			// 2299161 is the first Gregorian day, 1582-10-15; earlier day numbers use the Julian
			// calendar.
			if (I < 2299161)
				A = (double)(I + 1524);
			else
			{
				double B = (long)Math.Floor(((double)I - 1867216.25) / 36524.25);
				A = (double)I + B - (long)Math.Floor(B / 4) + 1525;
			}
			long C = (long)Math.Floor((A - 122.1) / 365.25);
			long D = (long)Math.Floor(365.25 * C);
			long E = (long)Math.Floor((A - (double)D) / 30.6001);
			double F = A - (double)D - (long)Math.Floor(30.6001 * E) + (jd + 0.5 - (double)I);
			// E is 14 or 15 for January and February, which gives months 1 and 2. The (7 + month)
			// / 10 term subtracts one more year only for March onward.
			this.month = (int)(E - 1 - 12 * (E / 14));
			this.year = (int)(C - 4715 - (long)((7 + this.month) / 10));
			this.day = (int)(F + localZone / 24.0);
			double dhour = (F - (double)this.day) * 24.0 + localZone;
			this.hour = (int)dhour;
			double dmin = (dhour - (double)this.hour) * 60;
			this.minute = (int)dmin;
			this.seconds = (dmin - (double)this.minute) * 60;
			this.utc_offset = 0;
			this.tzname = "UTC";
		}

		/// <summary>
		/// The local shift is added before the UTC conversion, and the DateTime cast then treats
		/// the fields as local time. Fractional seconds are truncated.
		/// </summary>
		public static long JD2Timestamp(double jd)
		{
			double tdb = jd + JDShiftFromUTCToLocal;
			AstroDate date = AstroDate.TDBtoUTC(tdb);
			TimeSpan span = (DateTime)date - unixDate;
			return (long)span.TotalSeconds;
		}

		/**
	 *
	 * @param {number} s number of seconds
	 * @return {number} convert given number of seconds to days
	 */
		public static double secsToDays(double s)
		{
			return s * (1.0 / 86400.0);
		}

		/**
		 *
		 * @param {number} d number of days
		 * @return {number} convert given number of days to seconds
		 */
		public static double daysToSecs(double d)
		{
			return d * 86400.0;
		}

		/* source: http://ssd.jpl.nasa.gov/?horizons_doc
		 *
		 * The convention,  when inputting or output Dynamical Time, is that only a Julian Day
		 * Number in the Terrestrial Time (TT) time scale is used. Whereas, in the Universal Time
		 * (UT) time scale both a Julian Day Number and calendar date are legal, and stored internally
		 * as 'TDB'. There is specifically no such thing as Terrestrial Dynamical Time (TDT) and use
		 * of 'TDT' in user input (command-line) will generate an error message.
		 *
		 * You can mix UT and TT on the same command line, if you wish. Tell HORIZONS the UT date,
		 * assuming CALENDAR mode, or the JD-TT value, if in JD mode, and its UT equivalent value
		 * will also be printed.
		 *
		 *
		 */

		/* conversion from UTC to TDB:
		 *  UTC => TAI (bu using leap-seconds lookup table)
		 *  TAI => TT (by adding 32.184 sec constant)
		 *  TT => TDB (using periodic variations formula)
		 */
		public static double UTCtoTDB(DateTime utc)
		{
			// convert UTC to TAI:
			double tai = UTCtoTAI(utc);
			// convert TAI to TT:
			double tt = TAItoTT(tai);
			// finally convert TT to TDB:
			return TTtoTDB(tt);
		}

		/*** conversions between different atomic/astro times: ***/
		/* TAI => TT
		 * TT = TAI + 32.184 seconds
		 */
		public static double TAItoTT(double tai)
		{
			return tai + secsToDays(dTA);
		}

		/* UTC => TAI conversion: uses the LeapSeconds lookup below */
		public static double UTCtoTAI(DateTime utc)
		{
			// Entry 0 is the fallback for dates before the second record. The scan runs newest
			// first and never tests index 0, and dates past the last record keep its 34 s.
			double offset = LeapSeconds[0].seconds;

			// The lookup uses the date at 0h, matching the table's midnight thresholds. The time
			// of day is added afterwards in seconds.
			AstroDate now = new AstroDate(utc.Year, utc.Month, utc.Day);
			double ndate = (double)now;

			for (int l = LeapSeconds.Length - 1; l > 0; l--)
				if (ndate >= LeapSeconds[l].t)
				{
					offset = LeapSeconds[l].seconds;
					break;
				}

			// 86400 seconds per day
			double tai = ndate + secsToDays(utc.Hour * 60.0 * 60 + utc.Minute * 60.0 + utc.Second + (float)utc.Millisecond / 1000 + offset);
			return tai;
		}

		// JD in UTC to TAI
		public static double JDtoTAI(double jd)
		{
			double offset = LeapSeconds[0].seconds;

			for (int l = LeapSeconds.Length - 1; l > 0; l--)
				if (jd >= LeapSeconds[l].t)
				{
					offset = LeapSeconds[l].seconds;
					break;
				}

			return jd + secsToDays(offset);
		}

		// JD in UTC to TDB
		public static double JDtoTBD(double jd)
		{
			double tai = JDtoTAI(jd);
			return TTtoTDB(TAItoTT(tai));
		}

		/* TAI => UTC conversion: uses the LeapSeconds lookup below */
		public static AstroDate TAItoUTC(double tai)
		{
			// Each entry is tested against TAI minus its own offset and minus the previous offset.
			// The second branch catches an instant inside an inserted second: it converts with the
			// new offset, giving 23:59:59.x, and then adds the difference back, so seconds reads
			// 60.x.
			double offset = LeapSeconds[0].seconds;
			long i = 0;

			for (int l = LeapSeconds.Length - 1; l > 0; l--)
				if (tai - secsToDays(LeapSeconds[l].seconds) >= LeapSeconds[l].t)
				{
					offset = LeapSeconds[l].seconds;
					break;
				}
				else if (tai - secsToDays(LeapSeconds[l - 1].seconds) >= LeapSeconds[l].t)
				{
					offset = LeapSeconds[l].seconds;
					i = LeapSeconds[l].seconds - LeapSeconds[l - 1].seconds;
					break;
				}

			// 86400 seconds per day
			AstroDate date = new AstroDate(tai - secsToDays(offset));
			date.seconds += i;
			return date;
		}

		/*** from TDB/TT to UTC (experimental) ***/
		// TT => TDB
		public static double TTtoTDB(double tt)
		{
			// The correction is evaluated at TT here and at TDB in TDBtoTT. Its amplitude is K =
			// 1.657 ms, so the argument mismatch is negligible and the two functions invert each
			// other closely.
			return tt + secsToDays(TDBcorrection(tt));
		}

		// TT => TAI
		public static double TTtoTAI(double tt)
		{
			return tt - secsToDays(dTA);
		}

		// TDB => TT
		public static double TDBtoTT(double tdb)
		{
			return tdb - secsToDays(TDBcorrection(tdb));
		}

		// from USNO web site http://tycho.usno.navy.mil/systime.html
		// this is only accurate to about 30 microseconds for +_ 100 years
		public static double TDBcorrection(double tdb)
		{
			// convert julian day to sec from 2000-01-01 12h
			double d = daysToSecs(tdb - 2451545);
			// calculate M
			double M = M0 + M1 * d;
			// calculate E
			double E = M + EB * Math.Sin(M);
			// calculate TDB-TT in seconds
			return K * Math.Sin(E);
		}

		// convert TDB to UTC
		public static AstroDate TDBtoUTC(double tdb)
		{
			double tt = TDBtoTT(tdb);
			double tai = TTtoTAI(tt);
			return TAItoUTC(tai);
		}

		/** Easy Convesions **/
		/** AstroDate to Julian Day **/
		public static explicit operator double(AstroDate date)
		{
			int year = date.year;
			int month0 = date.month;
			// January and February count as months 13 and 14 of the previous year, so the leap day
			// falls at the end of the counted year.
			if (date.month <= 2)
			{
				year = date.year - 1;
				month0 = date.month + 12;
			}

			// Worked example for 2000-01-01 0h: year 1999 and month0 13 give 730134 + 428 + A(4 -
			// 19 = -15) + 1720996.5 + day 1 = 2451544.5. Dates before 1582-10-15 use the fixed
			// Julian-calendar A of -2.
			int A = -2;
			// The calendar cutover test uses the unshifted year and month.
			if (date.year > 1582 || (date.year == 1582 && (date.month > 10 || (date.month == 10 && date.day >= 15))))
				A = year / 400 - year / 100;

			return Math.Floor(365.25 * year)
				+ Math.Floor(30.6001 * (month0 + 1))
				 + A
				 + 1720996.5
			 + date.day
		 + date.hour / 24.0
		 + date.minute / 1440.0
		 + date.seconds / 86400.0;
		}

		/// <summary>
		/// The fields are read as local time and converted to UTC. seconds must be below 60, or the
		/// DateTime constructor throws ArgumentOutOfRangeException; TAItoUTC can return 60.x inside
		/// a leap second.
		/// </summary>
		public static explicit operator DateTime(AstroDate date)
		{
			DateTime dt = new DateTime(date.year, date.month, date.day, date.hour, date.minute, (int)date.seconds);
			return TimeZone.CurrentTimeZone.ToUniversalTime(dt);
		}

		// to reach that goal we need to calculate LeapSeconds, this is a table that helps to do this:
		private static LeapSecondRecord[] LeapSeconds =
		{
			new LeapSecondRecord(10 , 2441317.50000000),
			new LeapSecondRecord(11 , 2441499.50000000),
			new LeapSecondRecord(12 , 2441683.50000000),
			new LeapSecondRecord(13 , 2442048.50000000),
			new LeapSecondRecord(14 , 2442413.50000000),
			new LeapSecondRecord(15 , 2442778.50000000),
			new LeapSecondRecord(16 , 2443144.50000000),
			new LeapSecondRecord(17 , 2443509.50000000),
			new LeapSecondRecord(18 , 2443874.50000000),
			new LeapSecondRecord(19 , 2444239.50000000),
			new LeapSecondRecord(20 , 2444786.50000000),
			new LeapSecondRecord(21 , 2445151.50000000),
			new LeapSecondRecord(22 , 2445516.50000000),
			new LeapSecondRecord(23 , 2446247.50000000),
			new LeapSecondRecord(24 , 2447161.50000000),
			new LeapSecondRecord(25 , 2447892.50000000),
			new LeapSecondRecord(26 , 2448257.50000000),
			new LeapSecondRecord(27 , 2448804.50000000),
			new LeapSecondRecord(28 , 2449169.50000000),
			new LeapSecondRecord(29 , 2449534.50000000),
			new LeapSecondRecord(30 , 2450083.50000000),
			new LeapSecondRecord(31 , 2450630.50000000),
			new LeapSecondRecord(32 , 2451179.50000000),
			new LeapSecondRecord(33 , 2453736.50000000),
			new LeapSecondRecord(34 , 2454832.50000000)
		};

		static DateTime unixDate = new DateTime(1970, 1, 1, 0, 0, 0);

		/// <summary>
		/// Each record holds TAI - UTC in seconds, valid from JD t, a UTC midnight (hence the .5).
		/// Records must stay in ascending t order for the backward scans to work.
		/// </summary>
		private struct LeapSecondRecord
		{
			public int seconds;
			public Double t;

			public LeapSecondRecord(int seconds, Double t)
			{
				this.seconds = seconds;
				this.t = t;
			}
		};

	}
}
