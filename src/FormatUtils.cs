/*
 * Static helpers that turn astronomical numbers into localized display strings. Angles are split
 * into whole units, minutes and seconds by multiplying the leftover fraction by 60 each time.
 * Distances and periods pick their unit by size thresholds, and Julian dates pass through
 * TimeUtils to become local DateTime values. Unit words come from Localization.Localize keys.
 */
using System;
using Evrerel;
using Evrerel.Astronomy;
using UnityEngine;

public class FormatUtils
{
	public static double PC2LY = 3.26163344;

	public static string HourToString(double v)
	{
		int h = (int)v;
		// Only h carries the sign; for example, 5.75 yields 5, 45 and 0.
		v = Math.Abs(v - h) * 60;
		int m = (int)v;
		v = (v - m) * 60;
		int s = (int)v;
		return string.Format("{0}{1} {2:00}{3} {4:00}{5}", h, Localization.Localize ("shour"), m, Localization.Localize ("sminute"), s, Localization.Localize ("ssecond"));
	}

	public static string DegreeToString(double v, bool withPlus)
	{
		string sign = withPlus ? "+" : string.Empty;
		// The sign is removed first so the split works on the magnitude: -12.5 prints as -12° 30'
		// 0.00", and withPlus gives "+" to non-negative values.
		if (v < 0) {
			v = -v;
			sign = "-";
		}
		int h = (int)v;
		v = Math.Abs(v - h) * 60;
		int m = (int)v;
		v = (v - m) * 60;
		return string.Format("{0}{1}° {2:00}' {3:0.00}\"", sign, h, m, v);
	}
	
	public static string FormatDistancePC(double v)
	{
		string s = string.Empty;
		// 2500 pc falls below 1e6, so it prints as 2.5 kiloparsecs.
		if (v < 1e3)
		{
			s = Localization.Localize("sparsec");
		}
		else if (v < 1e6)
		{
			s = Localization.Localize("skparsec");
			v /= 1e3;
		}
		else
		{
			s = Localization.Localize("smparsec");
			v /= 1e6;
		}
		return string.Format("{0:0.##} {1}", v, s);
	}
	
	public static string FormatDistanceLY(double v)
	{
		return string.Format("{0:0.###} {1}", v, Localization.Localize("lightyear"));
	}

	public static string FormatDay(int day)
	{
		// The day is an offset from January 1 of the current year, so day 0 gives January 1.
		AstroDate n = new AstroDate(TimeUtils.GetNowJD(), 0f);
		AstroDate yn = new AstroDate(n.year, 1, 1);
		AstroDate ydn = new AstroDate((double)yn + day, 0f);
		return ((System.DateTime)ydn).ToString("d MMMM");
	}

	public static string FormatSpeed(double v)
	{
		return string.Format("{0} {1}/{2}", v, Localization.Localize("kmeter"), Localization.Localize("ssecond"));
	}

	public static string FormatPeriod(double v)
	{
		// v is in days: 800 prints as 2.19 Julian years, and 0.5 prints as 12 hours. Anything up
		// to one hour prints in minutes.
		if (v > 365)
		{
			return string.Format("{0:0.##} {1}", v / 365.25, Localization.Localize("julianyears"));
		}
		if (v * 24 > 1)
		{
			return string.Format("{0:0.##} {1}", v * 24, Localization.Localize("shour"));
		}
		return string.Format("{0:0.###} {1}", v * 60 * 24, Localization.Localize("sminute"));
	}

	public static string FormatDistanceAU(double v)
	{
		return string.Format("{0:0.##} {1}", v, Localization.Localize("AU"));
	}

	public static string FormatKM(double v)
	{
		return string.Format("{0:0.##} {1}", v, Localization.Localize("kmeter"));
	}

	public static string FormatValue(double v)
	{
		return string.Format("{0:0.##}", v);
	}

	public static string FormatLonLat(double v, string positive, string negative, int sign = 3)
	{
		string suffix = positive;
		if (v < 0)
		{
			v = -v;
			suffix = negative;
		}
		// Values above 180 wrap around, so 200 shows as 160 with the negative suffix.
		if (v > 180)
		{
			v = 360 - v;
			suffix = negative;
		}
		int h = (int)v;
		v = (v - h) * 60;
		int m = (int)v;
		v = (v - m) * 60;
		int s = (int)v;
		// 1 shows degrees only, 2 adds minutes, and any other value also adds seconds.
		if (sign == 1)
		{
			return string.Format("{0}°{1}", h, suffix);
		}
		else if (sign == 2)
		{
			return string.Format("{0}° {1:00}'{2}", h, m, suffix);
		}
		else
		{
			return string.Format("{0}° {1:00}' {2:00}\"{3}", h, m, s, suffix);
		}
	}

	public static string FormatTime(double JD)
	{
		// A zero JD counts as no value and prints a dash.
		if (JD == 0.0)
		{
			return "-";
		}
		return FormatTime(TimeUtils.LocalDate(JD));
	}

	public static string FormatTime(DateTime date)
	{
		if (Device.Is12HourFormat)
		{
			string s = Localization.systemLanguage;
			// Culture names use hyphens, so en_US becomes en-US. If the culture can't be created,
			// en-US is used.
			s = s.Replace("_", "-");
			System.Globalization.CultureInfo cinfo;
			try
			{
				cinfo = System.Globalization.CultureInfo.CreateSpecificCulture(s);
			}
			catch
			{
				cinfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			}
			return date.ToString ("t", cinfo);
		}
		return date.ToString ("t");
	}

	public static string FormatYears(double v)
	{
		return string.Format("{0:0.##} {1}", v, Localization.Localize("julianyears"));
	}

	public static string FormatDateAndTime(double JD)
	{
		var dateStr = "---";
		try
		{
			// Any failure while converting or formatting yields "errorJD" instead of throwing.
			dateStr = Evrerel.TimeUtils.LocalDate(JD).ToString("yyyy-MMM-dd HH:mm:ss");
		}
		catch
		{
			dateStr = "errorJD";
		}
		return dateStr;
	}
}
