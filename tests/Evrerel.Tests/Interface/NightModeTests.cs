/*
 * Checks that switching on night mode recolours text that is already on screen with the night
 * value of the cellTextColor style key, and greys out the Atmosphere item. Also checks what Styles
 * gives for a key it does not hold.
 */
using Evrerel.Interface;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    public class NightModeTests : InterfaceFixture
    {
        [Fact]
        public void NightModeRecoloursTheOpenScreen()
        {
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));
            Tap(Row("Settings"));
            var text = Row("Night mode").GetChild<SpriteText>("Text");
            // Read before the switch, this is the day colour.
            Color day = Styles.Instance.ColorByKey("cellTextColor");
            Assert.Equal(day, text.GetComponentInChildren<TextMesh>().color);

            Tap(Row("Night mode").GetComponentInChildren<Switcher>());

            Assert.True(States.IsNightMode);
            // The same key gives a different colour once night mode is on.
            Color night = Styles.Instance.ColorByKey("cellTextColor");
            Assert.NotEqual(day, night);
            Assert.Equal(night, text.GetComponentInChildren<TextMesh>().color);
            // Night mode blocks the atmosphere, so its switch is greyed out.
            Assert.False(ui.IsItemEnabled("Atmosphere"));
        }

        [Fact]
        public void MissingStyleKeyGivesYellowOrTheDefaultKey()
        {
            // A missing colour key gives yellow, and the second argument names a key to use in its
            // place. A missing font size key gives 100.
            Assert.Equal(Color.yellow, Styles.Instance.ColorByKey("noSuchKey"));
            Assert.Equal(Styles.Instance.ColorByKey("cellTextColor"), Styles.Instance.ColorByKey("noSuchKey", "cellTextColor"));
            Assert.Equal(100, Styles.Instance.FontSizeByKey("noSuchKey"));
        }
    }
}
