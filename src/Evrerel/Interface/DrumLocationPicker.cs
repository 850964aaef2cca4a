/*
 * Shows a location on six scrolling drums and converts between drum indices and signed decimal
 * degrees. Labels wrap the index, so a number drum can scroll past either end, while the two
 * hemisphere drums are scrolled back to their two rows. Reading CurrentLocation caps the magnitude
 * at the largest whole degree, and setting it rounds the angle to whole minutes.
 */
using System;
using UnityEngine;
using Evrerel.LocationService;

namespace Evrerel.Interface
{
	/// <summary>
	/// Picks a place by its coordinates on drums: degrees, minutes and hemisphere of the latitude
	/// and of the longitude.
	/// </summary>
	public class DrumLocationPicker : Control
	{
		public TextDrum Latitude, LatitudeMinutes, NorthSouth;
		public TextDrum Longitude, LongitudeMinutes, EastWest;

		public override void Awake()
		{
			base.Awake();
			// Latitude shows 0 to 90 and longitude 0 to 180; index -1 shows 90° and 180°
			// respectively.
			Latitude.GetString = index => Wrap(index, 91) + "°";
			Longitude.GetString = index => Wrap(index, 181) + "°";
			LatitudeMinutes.GetString = LongitudeMinutes.GetString = index => string.Format("{0:00}'", Wrap(index, 60));
			// Indices other than 0 and 1 get an empty label until the drum is scrolled back.
			NorthSouth.GetString = index => index == 0 ? "N" : index == 1 ? "S" : string.Empty;
			EastWest.GetString = index => index == 0 ? "E" : index == 1 ? "W" : string.Empty;
			// The hemisphere drums have two rows only.
			NorthSouth.OnIndexChanged = (index, prevIndex) => NorthSouth.ScrollToIndex(Mathf.Clamp(index, 0, 1));
			EastWest.OnIndexChanged = (index, prevIndex) => EastWest.ScrollToIndex(Mathf.Clamp(index, 0, 1));
		}

		static int Wrap(int index, int count)
		{
			// Adding count before the second modulo makes negative indices positive: index -1 with
			// count 60 gives (-1 + 60) % 60 = 59.
			return (index % count + count) % count;
		}

		static double Angle(TextDrum degrees, int count, TextDrum minutes, TextDrum sign)
		{
			// The cap keeps the magnitude at or below count - 1: latitude 90° 30' gives 90.5,
			// capped to 90. A sign drum on index 1 (S or W) makes the angle negative.
			double angle = Math.Min(Wrap(degrees.CurrentIndex, count) + Wrap(minutes.CurrentIndex, 60) / 60.0, count - 1);
			return sign.CurrentIndex == 1 ? -angle : angle;
		}

		static void SetAngle(double angle, TextDrum degrees, TextDrum minutes, TextDrum sign)
		{
			// Rounds to whole minutes: 12.345° gives 740.7, rounded to 741 minutes, so 12° and
			// 21'.
			int totalMinutes = (int)Math.Round(Math.Abs(angle) * 60);
			degrees.CurrentIndex = totalMinutes / 60;
			minutes.CurrentIndex = totalMinutes % 60;
			sign.CurrentIndex = angle < 0 ? 1 : 0;
		}

		public Location CurrentLocation
		{
			get
			{
				// Altitude is always 0, and the location is typed User.
				return new Location(Angle(Latitude, 91, LatitudeMinutes, NorthSouth), Angle(Longitude, 181, LongitudeMinutes, EastWest), 0, Location.Type.User);
			}
			set
			{
				SetAngle(value.Latitude, Latitude, LatitudeMinutes, NorthSouth);
				SetAngle(value.Longitude, Longitude, LongitudeMinutes, EastWest);
			}
		}
	}
}
