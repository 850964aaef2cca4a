/*
 * Checks the Audio component of a started sky scene by reading two of its private fields through
 * reflection: the clip last played as a one-shot and the source that plays the music. Each test
 * starts the sky, lets it run frames with Run, and then looks at those fields. The static switches
 * Audio.IsSoundsOn and Audio.IsMusicOn are set by one test and cleared in Dispose, so they do not
 * carry over to the next test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evrerel.StarWalk;
using Evrerel.Tests.Interface;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Extras
{
    public class AudioTests : InterfaceFixture
    {
        /// <summary>
        /// Null until a one-shot has played, which the sounds-off test relies on.
        /// </summary>
        static readonly FieldInfo LastSound = typeof(Audio).GetField("_expSound", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo Music = typeof(Audio).GetField("_backgroundSource", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The two switches are static and outlive the test, so they go back to null before the
        /// fixture's own cleanup runs.
        /// </summary>
        public new void Dispose()
        {
            Audio.IsSoundsOn = null;
            Audio.IsMusicOn = null;
            base.Dispose();
        }

        static string Played(Audio audio)
        {
            // Throws if nothing has played yet, because the null field is dereferenced.
            return ((AudioClip)LastSound.GetValue(audio)).name;
        }

        // The scene's music comes from the catalogue's Background, the menu's click from its
        // Buttons, and a category's sound is picked at random, never the same twice in a row.
        [Fact]
        public void MusicClicksAndCategorySoundsComeFromTheCatalogue()
        {
            StartSky();
            var audio = Object.FindObjectOfType<Audio>();
            Run(10);
            var music = (AudioSource)Music.GetValue(audio);
            Assert.True(music.isPlaying);
            Assert.StartsWith("ambient", music.clip.name);

            SkyCore.interfaceScript.PlayClick();
            Assert.Equal("click", Played(audio));

            var stars = new List<string>();
            // Forty picks from three clips make it all but certain that each clip appears, while
            // every neighbouring pair is checked for a repeat.
            for (int i = 0; i < 40; i++)
            {
                Audio.PlayOneOfCategory("Stars");
                stars.Add(Played(audio));
            }
            // Distinct and OrderBy compare only the set of names, whatever order they came in.
            Assert.Equal(new[] { "star1", "star2", "star3" }, stars.Distinct().OrderBy(s => s));
            Assert.All(stars.Zip(stars.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        }

        // With sounds off nothing plays; with music off the music fades out and stops.
        [Fact]
        public void SoundsAndMusicOffAreSilent()
        {
            StartSky();
            var audio = Object.FindObjectOfType<Audio>();
            Run(10);
            Audio.IsSoundsOn = () => false;
            Audio.IsMusicOn = () => false;
            Audio.PlayOneOfCategory("Planets");
            Assert.Null(LastSound.GetValue(audio));

            // Forty-five steps leave time for the music to fade out before its source is checked.
            Run(45);
            Assert.False(((AudioSource)Music.GetValue(audio)).isPlaying);
        }
    }
}
