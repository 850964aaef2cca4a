using System.Linq;
using Evrerel.Interface;
using Evrerel.StarWalk;
using Evrerel.Tests.Interface;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Extras
{
    public class GreetingTests : InterfaceFixture
    {
        // J27: on the first start the greeting experiment's choice, the tutorial, shows the slides
        // of tutorial.json; closing it is kept, so the next start shows none.
        [Fact]
        public void FirstStartShowsTheTutorialOnce()
        {
            Player.Program.Launch(() => Object.FindObjectOfType<TutorialView>() != null, 900);
            var tutorial = Object.FindObjectOfType<TutorialView>();
            Player.Program.RunUntil(() => tutorial.IsOpened, 60);
            var slides = tutorial.GetComponentInChildren<TutorialSlideView>();
            Assert.Equal("Tutorial", PlayerPrefs.GetString("OpenGreetingScreenExperiment_v1.Config"));
            Assert.Equal(new[] { "Point at the sky", "The star spotter", "Search", "Stay informed" }, slides.slideData.Select(s => s.Title));

            Tap(tutorial.GetChild<Button>("SkipButton"));
            Assert.False(tutorial.IsOpened);
            Assert.Equal(0, PlayerPrefs.GetInt("ShowTutorialRED"));

            StartSky();
            Assert.False(Object.FindObjectOfType<TutorialView>()?.IsOpened ?? false);
        }

        // The notifications slide offers its button only while NotificationScript says the device
        // is not registered; on Android it always is, and the action has been asked for.
        [Fact]
        public void NotificationsSlideAsksNotificationScript()
        {
            StartSky();
            var tutorial = Object.FindObjectOfType<TutorialView>();
            var slides = tutorial.GetComponentInChildren<TutorialSlideView>();
            slides.CurrentSlide = slides.slideData.Length - 1;
            Run(2);
            var slide = slides.GetComponentInChildren<TutorialSlide>(true);
            Assert.Equal("turn_on_notifications", slides.slideData[slides.CurrentSlide].ButtonAction);
            Assert.False(slide.Button.gameObject.activeSelf);
            Assert.True(NotificationScript.Instance.IsAskedForRegistration);
        }
    }
}
