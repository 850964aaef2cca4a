/*
 * Opens the custom time drum picker through the Sky scene's menu and checks it. OpenPicker starts
 * the scene, taps the menu and its "Custom time" row, and returns the picker. One test drags the
 * month drum and confirms, checking the sky's time and its now mode. The other sets times
 * directly, checking the clamp at maxDate, day mending, the month drum's wrap and the AM/PM drum.
 */
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    public class TimePickerTests : InterfaceFixture
    {
        DrumTimePicker OpenPicker()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("Custom time"));
            return ui.GetComponentInChildren<TimePickView>().timePicker;
        }

        [Fact]
        public void ConfirmedDateSetsTheSkyTimeAndLeavesNowMode()
        {
            var picker = OpenPicker();
            picker.Time = new TimeStruct(2024, 12, 31, 22, 30);
            Run(10);

            // The month drum turned up by one row wraps from December to January.
            var month = picker.Month;
            // Control positions are measured from the screen's centre, so half the screen is added
            // to get touch coordinates, as Tap does.
            Vector2 centre = month.position + new Vector2(Screen.width, Screen.height) / 2;
            // One row's height in pixels: a quarter of the drum's circumference, split among its
            // visible rows.
            float row = month.drumRadius * Mathf.PI / 2 / month.VisibleCount * month.PixelScale;
            InputSimulator.BeginTouch(0, centre);
            Run(1);
            // A slow drag, over a second, so the drum does not fly on.
            for (int i = 1; i <= 30; i++)
            {
                // Thirty steps of a thirtieth of a row end exactly one row up.
                InputSimulator.MoveTouch(0, centre + new Vector2(0, row * i / 30));
                Run(1);
            }
            InputSimulator.EndTouch(0);
            Run(30);
            Assert.Equal(1, picker.Time.Month);
            Assert.Equal(2024, picker.Time.Year);

            var view = picker.GetComponentInParent<TimePickView>();
            view.confirmButton.OnButtonClick(view.confirmButton);
            // Only the month moves; 31 January exists, so the day stays 31.
            Assert.Equal(new TimeStruct(2024, 1, 31, 22, 30).JD, StarWalkTimeManager.Instance.JD, 6);
            Assert.False(StarWalkTimeManager.Instance.NowMode);
        }

        [Fact]
        public void DatePastTheLimitIsClampedAndABadDayIsMended()
        {
            var picker = OpenPicker();
            picker.Time = new TimeStruct(9000, 1, 1, 0, 0);
            Assert.Equal(picker.maxDate.Value.JD, picker.Time.JD);
            // The year drum's index is the year number itself.
            Assert.Equal(picker.maxDate.Value.Year, picker.Year.CurrentIndex);

            picker.Time = new TimeStruct(2023, 1, 30, 12, 0);
            picker.Month.CurrentIndex = 2;
            // Day 30 is cut to 28, February's last day in the common year 2023.
            Assert.Equal(28, picker.Time.Day);

            // At the last year the endless month drum's row before January wraps to December, past the limit.
            picker.Time = new TimeStruct(6000, 1, 1, 0, 0);
            picker.Month.CurrentIndex = 0;
            Assert.Equal("Jan", picker.Month.GetString(picker.Month.CurrentIndex));
            // Noon starts the afternoon and midnight the morning.
            picker.Time = new TimeStruct(2024, 5, 5, 12, 0);
            // Index 1 is the afternoon.
            Assert.Equal(1, picker.Am.CurrentIndex);
            picker.Time = new TimeStruct(2024, 5, 5, 0, 0);
            Assert.Equal(0, picker.Am.CurrentIndex);
        }
    }
}
