/*
 * Static helpers that turn astronomical numbers into localized display strings. They cover
 * sexagesimal hours and degrees, distances in parsecs, light years, AU, kilometres or miles,
 * periods, speeds, longitudes and latitudes, and Julian dates. Unit labels come from
 * Localization.Localize keys. The Julian-date overloads go through TimeUtils.LocalDate before
 * formatting.
 */
using System;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
	public class FormatUtils {
		public static double PC2LY = 3.26163344;
		/// <summary>
		/// Multiplied into kilometre values by FormatSpeed and FormatMI.
		/// </summary>
		public static double KM2MI = 0.621371;
		
		/// <summary>
		/// Only h keeps the sign. Minutes and seconds come from the absolute remainder and are
		/// truncated, not rounded, so 5.5 gives 5, 30 and 0.
		/// </summary>
		public static string HourToString(double v){
			int h = (int) v;
			v = Math.Abs (v - h) * 60;
			int m = (int) v;
			v = (v - m) * 60;
			int s = (int)v;
			return string.Format ("{0}{1} {2:00}{3} {4:00}{5}", h, Localization.Localize ("shour"), m, Localization.Localize ("sminute"), s, Localization.Localize ("ssecond"));
		}
		
		/// <summary>
		/// The sign is split off first, so degrees, minutes and the fractional seconds all come
		/// from the magnitude. For example, -12.5125 gives "-12° 30' 45.00\"".
		/// </summary>
		public static string DegreeToString (double v, bool withPlus){
			string sign = withPlus ? "+" : string.Empty;
			if (v < 0) {v = -v; sign = "-";}
			int d = (int) v;
			v = Math.Abs (v - d) * 60;
			int m = (int) v;
			v = (v - m) * 60;
			return string.Format ("{0}{1}° {2:00}' {3:0.00}\"", sign, d, m, v);
		}
		
		/// <summary>
		/// Picks the unit by size and scales to match, so 2500 becomes "2.5" with the skparsec
		/// label.
		/// </summary>
		public static string FormatDistancePC (double v){
			string unit = string.Empty;
			if (v < 1000){
				unit = Localization.Localize ("sparsec");
			}else if (v < 1000000){
				unit = Localization.Localize ("skparsec");
				v /= 1000;
			}else{
				unit = Localization.Localize ("smparsec");
				v /= 1000000;
			}
			return string.Format ("{0:0.##} {1}", v, unit);
		}
		
		public static string FormatDistanceLY (double v){
			return string.Format ("{0:0} {1}", v, Localization.Localize ("lightyear"));
		}
		
		/// <summary>
		/// Builds the date that lies day days after January 1 of the current year, found from
		/// TimeUtils.GetNowJD. It is shown as day number and full month name, so day 0 gives
		/// January 1.
		/// </summary>
		public static string FormatDay (int day){
			AstroDate start = new AstroDate (TimeUtils.GetNowJD (), 0);
			AstroDate startYear = new AstroDate (start.year, 1, 1);
			AstroDate offset = new AstroDate ((double)startYear + day, 0);
			return ((DateTime)offset).ToString ("d MMMM");
		}

		public static string FormatSpeed(double v, bool imperial = false){
			if (!imperial)
				return string.Format ("{0} {1}/{2}", v, Localization.Localize ("kmeter"), Localization.Localize ("ssecond"));
			return string.Format ("{0} {1}/{2}", v * KM2MI, Localization.Localize ("mi"), Localization.Localize ("ssecond"));
		}

		/// <summary>
		/// The input is in days: above 365 it is converted to Julian years of 365.25 days, above
		/// 1/24 day in hours, and otherwise in minutes. For example 0.5 gives 12 hours.
		/// </summary>
		public static string FormatPeriod(double v){
			if (v > 365)
				return string.Format ("{0:0.##} {1}", v / 365.25, Localization.Localize("julianyears")); 
			// Values of one hour or less fall through to minutes, so 0.01 days gives 14.4 minutes.
			if (v * 24 > 1)
				return string.Format ("{0:0.##} {1}", v * 24, Localization.Localize ("shour"));
			return string.Format("{0:0.###} {1}", v * 60 * 24, Localization.Localize("sminute"));
		}

		public static string FormatDistanceAU(double v){
			return string.Format ("{0:0.##} {1}", v, Localization.Localize ("AU"));
		}
		public static string FormatKM(double v){
			return string.Format ("{0:0.##} {1}", v, Localization.Localize ("kmeter"));
		}
		public static string FormatMI (double v){
			return string.Format ("{0:0.##} {1}", v * KM2MI, Localization.Localize ("mi"));
		}
		public static string FormatValue(double v){
			return string.Format ("{0:0.##}", v);
		}

		/// <summary>
		/// Negative values take the negative label. Values above 180 are folded to 360 - v and also
		/// labelled negative, so 270 becomes 90 with the negative label. A sign of 1 prints degrees
		/// only, 2 adds minutes, and any other value adds truncated seconds.
		/// </summary>
		public static string FormatLonLat(double v, string positive, string negative, int sign = 3){
			string s = positive;
			if (v < 0) {v = -v; s = negative;}
			if (v > 180) {v = 360 - v; s = negative;}
			int d = (int) v;
			v = (v - d) * 60;
			int m = (int) v;
			v = (v - m) * 60;
			int ss = (int) v;
			if (sign == 1) return string.Format ("{0}°{1}", d, s);
			else if (sign == 2) return string.Format ("{0}° {1:00}'{2}", d, m, s);
			else return string.Format ("{0}° {1:00}' {2:00}\"{3}", d, m, ss, s);
		}

		public static string FormatTime (double JD){
			// A JD of 0 means no time and prints "-".
			if (JD == 0)
				return "-";
			return FormatTime (TimeUtils.LocalDate (JD));
		}

		public static string FormatTime (DateTime date){
			// In 12-hour mode the short-time pattern comes from the system-language culture, with
			// en-US used when that name cannot be made into a culture. Otherwise the current
			// culture is used.
			if (Device.Is12HourFormat) {
				// System Language has format language_COUNTRY, for example: uk_UA, en_US
				string sysLang = Localization.systemLanguage.Replace ("_", "-");
				System.Globalization.CultureInfo ci;
				try {
					ci = System.Globalization.CultureInfo.CreateSpecificCulture (sysLang);
				} catch {
					ci = System.Globalization.CultureInfo.CreateSpecificCulture ("en-US");
				}
				return date.ToString ("t", ci);
			}
			return date.ToString ("t");
		}

		public static string FormatYears(double v){
			return string.Format ("{0:0.##} {1}", v, Localization.Localize ("julianyears"));
		}

		public static string FormatDateAndTime (double JD){
			string s = "---";
			// Any exception from the conversion or formatting gives "errorJD", so the initial
			// "---" is always replaced.
			try
			{
				// The HH pattern is the 24-hour clock.
				s = TimeUtils.LocalDate(JD).ToString ("yyyy-MMM-dd HH:mm:ss");
			}catch{
				s = "errorJD";
			}
			return s;
		}

		public static string FormatDate (DateTime date){
			// Converts to local time first, then uses the region culture for the month
			// abbreviation.
			return date.ToLocalTime ().ToString ("MMM d, yyyy", Localization.RegionCultureInfo);
		}
	}
}
