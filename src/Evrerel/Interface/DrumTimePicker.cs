/*
 * Shows a date and time as six scrolling text drums (year, month, day, hour, minute, AM/PM) drawn
 * by their own camera. Each drum keeps an unbounded integer index, and the display strings wrap it
 * by the field's period. Awake installs the formatters and change callbacks, so it must run before
 * the drums are used. Every drum change first repairs a day past the month's end, then pulls the
 * drums back inside minDate/maxDate. Time reads the wrapped indices into a TimeStruct clamped by
 * Julian day, and OnLayout aims the camera so the drums fill the control's clipped screen
 * rectangle.
 */
using Evrerel.Interface;
using UnityEngine;
using System;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
  public class DrumTimePicker : Control
  {
    public Camera drumCamera;
    public TextDrum Year, Month, Day;
    public TextDrum Hour, Minute;
    public TextDrum Am;

    #region Localization

    /// <summary>
    /// Indexed 0–11 from the wrapped month index; each entry is passed to Localization.Localize as
    /// a key.
    /// </summary>
    public string[] monthNames =
    {
      "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
    };
    const string AMstring = "AM";
    const string PMstring = "PM";
    #endregion

    public TimeStruct? minDate;
    public TimeStruct? maxDate;

    /// <summary>
    /// When true, the hour drum shows 1–12 and the AM drum is shown; OnLayout applies changes to
    /// this flag.
    /// </summary>
    public bool AmPm;

    public override void Awake()
    {
      base.Awake();

      AmPm = Device.Is12HourFormat;
      Am.gameObject.SetActive(AmPm);

      Year.GetString = index => TimeStruct.FormatYear(index);
      // The month index is 1-based and wraps: 13 gives ((12 % 12) + 12) % 12 = 0, "Jan", and 0
      // gives (-1 + 12) % 12 = 11, "Dec". Adding the period before the second % keeps negative
      // remainders in range.
      Month.GetString = index => Localization.Localize(monthNames[((index - 1) % 12 + 12) % 12]);
      // Always shows 1–31 whatever the month; CheckBadDay moves the drum off days the month lacks.
      Day.GetString = index => ((((index - 1) % 31) + 31) % 31 + 1).ToString();
      Hour.GetString = index =>
      {
        // Index -1 gives 23; in 12-hour mode 23 becomes 11, 0 becomes 12 and 12 stays 12.
        int i = (index % 24 + 24) % 24;
        if (AmPm)
        {
          if (i > 12)
            i -= 12;
          if (i == 0)
            i = 12;
        }
        return string.Format("{0:00}", i);
      };

      Minute.GetString = index => string.Format("{0:00}", ((index % 60) + 60) % 60);
      Am.GetString = index => index == 0 ? AMstring : index == 1 ? PMstring : string.Empty;

      // Year and month changes pass direction 0, so a day that no longer exists is pulled back to
      // the month's last day.
      Year.OnIndexChanged = (index, prevIndex) =>
      {
        CheckBadDay(index, Month.CurrentIndex, Day.CurrentIndex, 0);
        CheckDateOutOfRange();
      };
      Month.OnIndexChanged = (index, prevIndex) =>
      {
        CheckBadDay(Year.CurrentIndex, index, Day.CurrentIndex, 0);
        CheckDateOutOfRange();
      };
      Day.OnIndexChanged = (index, prevIndex) =>
      {
        // The sign of index - prevIndex tells CheckBadDay whether the user scrolled forward.
        CheckBadDay(Year.CurrentIndex, Month.CurrentIndex, index, index - prevIndex);
        CheckDateOutOfRange();
      };
      Hour.OnIndexChanged = (index, prevIndex) =>
      {
        Am.ScrollToIndex(AmIndexByHourIndex(index));
        CheckDateOutOfRange();
      };
      Minute.OnIndexChanged = (index, prevIndex) => CheckDateOutOfRange();
      Am.OnIndexChanged = (index, prevIndex) =>
      {
        // Hour changes also scroll this drum, so the focus check limits the ±12-hour shift of Hour
        // to scrolls the user makes on the AM drum itself.
        if (Am == MouseManager.FocusControl)
          Hour.CurrentIndex = Hour.CurrentIndex + 12 * Math.Sign(index - prevIndex);

        CheckDateOutOfRange();
      };
    }

    void OnApplicationPause(bool pause)
    {
      if (!pause)
      {
        // Only updates the flag; the drums change on the next OnLayout.
        AmPm = Device.Is12HourFormat;
      }
    }

    void CheckBadDay(int yearIndex, int monthIndex, int dayIndex, int direction)
    {
      // DateTime.DaysInMonth accepts years 1–9999. Larger years are capped, and years ≤ 0 are
      // folded into 1–2000 only to get a month length: 0 maps to 2000, -3 to 1997.
      yearIndex = Math.Min(yearIndex, 9999);
      int maxDay = DateTime.DaysInMonth(yearIndex > 0 ? yearIndex : ((yearIndex - 1) % 2000 + 2000) % 2000 + 1, ((monthIndex - 1) % 12 + 12) % 12 + 1);
      int day = ((dayIndex - 1) % 31 + 31) % 31 + 1;
      if (day > maxDay)
      {
        // For day 30 in a 28-day month: scrolling forward moves 30 + (32 − 30) = 32, which shows
        // day 1 of the drum's next cycle. Otherwise it moves 30 + (28 − 30) = 28, the last valid
        // day.
        Day.ScrollToIndex(dayIndex + (direction > 0 ? 32 - day : maxDay - day));
      }
    }

    /// <summary>
    /// Clamps field by field from year down. A finer drum is clamped only when every coarser field
    /// is at or past the bound. For example, a year equal to maxDate.Year with an earlier month
    /// scrolls only the year. The year is compared by raw index; the other fields are wrapped
    /// first.
    /// </summary>
    private void CheckDateOutOfRange()
    {
      if (maxDate.HasValue)
      {
        if (Year.CurrentIndex >= maxDate.Value.Year)
        {
          Year.ScrollToIndex(maxDate.Value.Year);

          if (WrapIndex(Month.CurrentIndex, 12, 1) >= maxDate.Value.Month)
          {
            Month.ScrollToIndex(maxDate.Value.Month);

            if (WrapIndex(Day.CurrentIndex, 31, 1) >= maxDate.Value.Day)
            {
              Day.ScrollToIndex(maxDate.Value.Day);

              if (WrapIndex(Hour.CurrentIndex, 24, 0) >= maxDate.Value.Hour)
              {
                Hour.ScrollToIndex(maxDate.Value.Hour);

                if (WrapIndex(Minute.CurrentIndex, 60, 0) >= maxDate.Value.Minute)
                {
                  Minute.ScrollToIndex(maxDate.Value.Minute);
                }
              }
            }
          }
        }
      }

      if (minDate.HasValue)
      {
        if (Year.CurrentIndex <= minDate.Value.Year)
        {
          Year.ScrollToIndex(minDate.Value.Year);

          if (WrapIndex(Month.CurrentIndex, 12, 1) <= minDate.Value.Month)
          {
            Month.ScrollToIndex(minDate.Value.Month);

            if (WrapIndex(Day.CurrentIndex, 31, 1) <= minDate.Value.Day)
            {
              Day.ScrollToIndex(minDate.Value.Day);

              if (WrapIndex(Hour.CurrentIndex, 24, 0) <= minDate.Value.Hour)
              {
                Hour.ScrollToIndex(minDate.Value.Hour);

                if (WrapIndex(Minute.CurrentIndex, 60, 0) <= minDate.Value.Minute)
                {
                  Minute.ScrollToIndex(minDate.Value.Minute);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps any index into first … first + period − 1; for example, WrapIndex(0, 12, 1) gives 12.
    /// </summary>
    int WrapIndex(int index, int period, int first)
    {
      return ((index - first) % period + period) % period + first;
    }

    int YearByIndex(int yearIndex)
    {
      return yearIndex;
    }

    /// <summary>
    /// Year number and drum index are the same; the Time setter uses this inverse of YearByIndex.
    /// </summary>
    int IndexByYear(int year)
    {
      return year;
    }

    /// <summary>
    /// Index 1 (PM) is for hours 12–23; hours 0–11 give AM (index 0).
    /// </summary>
    int AmIndexByHourIndex(int hourIndex)
    {
      int h = (hourIndex % 24 + 24) % 24;
      return h >= 12 ? 1 : 0;
    }

    /// <summary>
    /// The getter wraps each index the same way the drums display it. If the resulting Julian day
    /// lies outside minDate/maxDate, the bound itself is returned.
    /// </summary>
    public TimeStruct Time
    {
      get
      {
        TimeStruct result = new TimeStruct(
            YearByIndex(Year.CurrentIndex),
            ((Month.CurrentIndex - 1) % 12 + 12) % 12 + 1,
            ((Day.CurrentIndex - 1) % 31 + 31) % 31 + 1,
            (Hour.CurrentIndex % 24 + 24) % 24,
            (Minute.CurrentIndex % 60 + 60) % 60);

        if (minDate.HasValue)
        {
          if (result.JD < minDate.Value.JD)
          {
            return minDate.Value;
          }
        }

        if (maxDate.HasValue)
        {
          if (result.JD > maxDate.Value.JD)
          {
            return maxDate.Value;
          }
        }

        return result;
      }
      set
      {
        Year.CurrentIndex = IndexByYear(value.Year);
        // Month and day are stored as their 1-based values, which the getter's wrapping reads back
        // unchanged.
        Month.CurrentIndex = value.Month;
        Day.CurrentIndex = value.Day;
        Hour.CurrentIndex = value.Hour;
        Minute.CurrentIndex = value.Minute;
        Am.CurrentIndex = AmIndexByHourIndex(value.Hour);
      }
    }

    public void Stop()
    {
      Year.Stop();
      Month.Stop();
      Day.Stop();
      Hour.Stop();
      Minute.Stop();
      Am.Stop();
    }

    public override void OnLayout()
    {
      // Compares the AM drum's shown state with AmPm so that a flag change from OnApplicationPause
      // takes effect here. Hour is invalidated so its labels redraw in the new format.
      bool am = Am.gameObject.activeSelf;
      if (am != AmPm)
      {
        Hour.Invalidate();
        Am.gameObject.SetActive(AmPm);
      }

      float halfFOV = Mathf.Tan((drumCamera.fieldOfView / 2) * Mathf.Deg2Rad);
      // With t = tan(FOV/2), a plane at distance (size.y/2)/t exactly fills the view height.
      // Adding the scaled drum radius places the drum centre that much farther away, so its front
      // face lies on that plane.
      float delta = size.y / 2.0f / halfFOV + Day.drumRadius * PixelScale;

      Rect rect = ClippingPanel.ScreenClipping(position, size);

      // The rect is in screen pixels; subtracting half the screen moves the camera into the
      // interface's centred coordinates, and pixelRect limits drawing to the clipped area.
      drumCamera.transform.position = (Vector3)rect.center - new Vector3(Screen.width / 2, Screen.height / 2, delta);
      drumCamera.pixelRect = rect;
    }

    void Update()
    {
      // The width ends at the minute drum, plus the AM drum only when 12-hour mode shows it.
      DesignSize.x = Minute.BorderMin.x + Minute.DesignSize.x + (AmPm ? Am.DesignSize.x : 0);
    }
  }
}
