using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Button that represents current time in multiple formats
    /// </summary>
    public class TextClock : Button
    {
        /// <summary>
        /// Character size
        /// </summary>
        [SerializeField]
        private string _characterSizeTag;

        /// <summary>
        /// Use 12-hour format with am/pm suffix
        /// </summary>
        public bool UseAmPm;

        /// <summary>
        /// Text to show year (Ex. 2018)
        /// </summary>
        public SpriteText YearText;

        /// <summary>
        /// Text to show month (Ex. Jan)
        /// </summary>
        public SpriteText MonthText;

        /// <summary>
        /// Text to show day (Ex. 25)
        /// </summary>
        public SpriteText DayText;

        /// <summary>
        /// Text to show hour (Ex. 10)
        /// </summary>
        public SpriteText HourText;

        /// <summary>
        /// Text to show minute (Ex. 33)
        /// </summary>
        public SpriteText MinuteText;

        /// <summary>
        /// Text to show am/pm
        /// </summary>
        public SpriteText AM;

        /// <summary>
        /// Local time
        /// </summary>
        public TimeStruct localTime;

        /// <summary>
        /// Last updated time
        /// </summary>
        private TimeStruct lastLocalTime = new TimeStruct(Int32.MinValue, -1, -1, -1, -1);

        /// <inheritdoc/>
        public override void Awake()
        {
            base.Awake();

            // All texts share one character size tag so the clock parts scale together.
            YearText.characterSizeTag = _characterSizeTag;
            MonthText.characterSizeTag = _characterSizeTag;
            DayText.characterSizeTag = _characterSizeTag;
            HourText.characterSizeTag = _characterSizeTag;
            MinuteText.characterSizeTag = _characterSizeTag;
            AM.characterSizeTag = _characterSizeTag;

            // Reads the device's clock format once on startup; OnApplicationPause reads it again
            // on resume.
            UseAmPm = Device.Is12HourFormat;

            AM.SetActive(UseAmPm);
        }

        /// <inheritdoc/>
        public override void OnLayout()
        {
            base.OnLayout();

            // Size of the button
            DesignSize.x = UseAmPm ? 
                AM.DesignSize.x + AM.BorderMin.x : MinuteText.DesignSize.x + MinuteText.BorderMin.x;
        }

        /// <summary>
        /// Only the flag is reset here. Update then sees that the AM activity differs from the flag
        /// and redraws the hour.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            // Reset 12 hour format, in case the user changed settings
            if (!pause)
            {
                UseAmPm = Device.Is12HourFormat;
            }
        }

        /// <summary>
        /// Recalculate UI texts
        /// </summary>
        public void Update()
        {
            // Recalculate Year
            // Do not update, if year dod not change
            if (lastLocalTime.Year != localTime.Year)
            {
                YearText.Text = localTime.GetYearString();

                // Recalculate
                float unicodeSpaceOffset = localTime.Year > -99 ? 0 : YearText.InitialSize.x / 2;
                YearText.DesignSize.x = YearText.InitialSize.x + unicodeSpaceOffset;
                YearText.BorderMin.x = -unicodeSpaceOffset;
            }

            // Recalculate Month
            // Do not update, if month dod not change
            if (lastLocalTime.Month != localTime.Month)
            {
                MonthText.Text = localTime.GetMonthString();
            }

            // Recalculate Day
            // Do not update, if day dod not change
            if (lastLocalTime.Day != localTime.Day)
            {
                DayText.Text = localTime.GetDayString();
            }

            // Recalculate Hour
            // Do not update, if hour dod not change
            if (lastLocalTime.Hour != localTime.Hour || AM.gameObject.activeSelf != UseAmPm)
            {
                AM.SetActive(UseAmPm);
                AM.Text = localTime.GetAmPmSuffix(UseAmPm);
                HourText.Text = localTime.GetHourString(UseAmPm);
            }

            // Recalculate Minute
            // Do not update, if minute dod not change
            if (lastLocalTime.Minute != localTime.Minute)
            {
                MinuteText.Text = localTime.GetMinuteString();
            }

            // Save last local time
            lastLocalTime = localTime;
        }
    }
}
