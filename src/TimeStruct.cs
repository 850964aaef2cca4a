/*
 * Holds calendar fields for display and the time picker, and converts them to and from a Julian
 * Day in the local time zone. Years after 1582 go through DateTime and TimeUtils, while earlier
 * years go through AstroDate and its TDB to UTC conversion. Formatting helpers share a lazily
 * filled static cache of two-digit strings, which the constructors allocate.
 */
using System;
using Evrerel.Astronomy;

public struct TimeStruct
{
    // The fields, as the time picker's modes.
    public const int YEAR = 0, MONTH = 1, DAY = 2, HOUR = 3, MINUTE = 4;

    // Use this only for the display
    public int Year, Month, Day, Hour, Minute;
    /// <summary>
    /// Cache for values 0 to 59, so TwoDigit accepts only that range.
    /// </summary>
    static string[] two;
    
    public TimeStruct(DateTime time) {
        Year = time.Year;
        Month = time.Month;
        Day = time.Day;
        Hour = time.Hour;
        Minute = time.Minute;

        if (two == null) two = new string[60];
    }

    public TimeStruct(int year, int month, int day, int hour, int minute)
    {
        Year = year;
        Month = month;
        Day = day;
        Hour = hour;
        Minute = minute;

        if (two == null) two = new string[60];
    }

    public TimeStruct(double JD)
    {
		float zone = Evrerel.TimeUtils.LocalZoneHour(JD);
        // The zone offset in hours is added as a fraction of a day; e.g. zone 3 adds 0.125.
        var JDUTC = JD + zone / 24d;
        var dt = Evrerel.TimeUtils.JDToUTC(JDUTC);	// bad name, isn't it?
        if (dt.Year > 1582) {
            Year = dt.Year;
            Month = dt.Month;
            Day = dt.Day;
            Hour = dt.Hour;
            Minute = dt.Minute;
        }
        else {
			AstroDate tdb = new AstroDate(JD, zone);
            AstroDate utc = AstroDate.TDBtoUTC((double)tdb);
			Year = utc.year;
			Month = utc.month;
			Day = utc.day;
			Hour = utc.hour;
			Minute = utc.minute;
        }
        if (two == null) two = new string[60];
    }

    public double JD
    {
        get {
            if (Year > 1582) {
				var dt = new DateTime(Year, Month, Day, Hour, Minute, 0);
				// oops, dt is interpreted as local time
				double JD = Evrerel.TimeUtils.UTCtoJD(dt);
				JD -= Evrerel.TimeUtils.LocalZoneHour(JD) / 24;
				return JD;
            } else {
				// Builds the JD and removes the zone, then converts back and subtracts the
				// difference between the round trip and the estimate. This is a one-step
				// correction for the TDB to UTC shift.
				AstroDate utc = new AstroDate(Year, Month, Day, Hour, Minute, 1.0);
				double tdbJD = (double)utc;
				tdbJD -= Evrerel.TimeUtils.LocalZoneHour(tdbJD) / 24;
				AstroDate localtime = AstroDate.TDBtoUTC(tdbJD);
				double tdbErr = (double)localtime - tdbJD;
				return tdbJD - tdbErr;
            }
        }
    }

    public string Format(bool amPm) {
        return string.Format("{0}.{1:00}.{2:00} {3:00}:{4:00}{5}", GetYearString(), Month, Day, GetHourString(amPm), Minute, GetAmPmSuffix(amPm));
    }

    public static string FormatYear(int year) {
        // Years above 100 are shown bare, and 1 to 100 get the AD suffix. Zero and below are
        // astronomical years, so 0 is 1 BC and -99 is 100 BC.
        if (year > 100) return year.ToString();
        else if (year > 0) return year.ToString() + Localization.Localize("AD");
        else return (1 - year).ToString() + Localization.Localize("BC");
    }

    public string GetYearString() {
        return FormatYear(Year);
    }
    public string GetMonthString() {
        return TwoDigit(Month);
    }
    public string GetDayString() {
        return TwoDigit(Day);
    }
    public string GetHourString(bool useAmPm) {
        var hour = Hour;
        if (useAmPm) {
            // Hours 13 to 23 become 1 to 11, 0 becomes 12, and 12 stays.
            if (hour > 12) hour -= 12;
            else if (hour == 0) hour = 12;
        }
        return TwoDigit(hour);
    }
    public string GetMinuteString() {
        return TwoDigit(Minute);
    }
    public string GetAmPmSuffix(bool useAmPm) {
        if (useAmPm) {
            return Hour >= 12 ? "PM" : "AM";
        } else {
            return string.Empty;
        }
    }

    string TwoDigit(int value) {
        // Filled on first use; e.g. 7 becomes "07".
        if (string.IsNullOrEmpty(two[value])) two[value] = (value / 10).ToString() + (value % 10).ToString();
        return two[value];
    }

    public override string ToString() {
        // Uses day/month/year order without zero padding.
        return String.Format("{2}/{1}/{0} {3}:{4}", Year, Month, Day, Hour, Minute);
    }
}
