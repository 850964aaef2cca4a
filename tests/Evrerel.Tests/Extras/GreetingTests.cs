using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.LocationService;
using Evrerel.StarWalk;
using Evrerel.Tests.Interface;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Extras
{
    public class GreetingTests : InterfaceFixture
    {
        public GreetingTests()
        {
            // A first start's observer (no place yet), store and billing: the program keeps them
            // for the process.
            SkyCore.navigator = new Evrerel.Sky.Navigator();
            foreach (var name in new[] { "StoreProvider._instance", "Evrerel.BillingSystem.Billing._instance", "TuneStore._storeInitialized", "StoreProvider.OnSomethingChanged" })
            {
                int dot = name.LastIndexOf('.');
                var field = typeof(StoreProvider).Assembly.GetType(name.Substring(0, dot)).GetField(name.Substring(dot + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
            }
        }

        // On the first start the greeting experiment's choice, the tutorial, shows the slides
        // of tutorial.json; closing it is kept, so the next start shows none.
        [Fact]
        public void FirstStartShowsTheTutorialOnce()
        {
            var tutorial = LaunchToTutorial();
            var slides = tutorial.GetComponentInChildren<TutorialSlideView>();
            Assert.Equal("Tutorial", PlayerPrefs.GetString("OpenGreetingScreenExperiment_v1.Config"));
            Assert.Equal(new[] { "Point at the sky", "The star spotter", "Search", "Stay informed" }, slides.slideData.Select(s => s.Title));
            // A swipe to the left brings the next slide.
            var middle = new Vector2(Screen.width, Screen.height) / 2;
            for (int i = 1; i < slides.slideData.Length; i++)
                Swipe(new[] { middle + new Vector2(150, 0) }, new[] { middle - new Vector2(150, 0) });
            Assert.Contains(slides.GetComponentsInChildren<SpriteText>(), t => t.Text == "Stay informed");

            Tap(tutorial.GetChild<Button>("SkipButton"));
            Assert.False(tutorial.IsOpened);
            Assert.Equal(0, PlayerPrefs.GetInt("ShowTutorialRED"));

            StartSky(true);
            Assert.False(Object.FindObjectOfType<TutorialView>()?.IsOpened ?? false);
        }

        // A drag held still before the finger lifts turns the slide only past half its width.
        [Fact]
        public void AHeldDragTurnsTheSlidePastHalfItsWidth()
        {
            var tutorial = LaunchToTutorial();
            var slides = tutorial.GetComponentInChildren<TutorialSlideView>();
            var middle = new Vector2(Screen.width, Screen.height) / 2;
            Swipe(new[] { middle }, new[] { middle - new Vector2(slides.size.x / 4, 0) }, 10);
            Assert.Equal(0, slides.CurrentSlide);
            Swipe(new[] { middle }, new[] { middle - new Vector2(slides.size.x * 2 / 3, 0) }, 10);
            Assert.Equal(1, slides.CurrentSlide);
        }

        // A first start from the player's own start, until the tutorial stands open.
        static TutorialView LaunchToTutorial()
        {
            Player.Program.Launch(() => Object.FindObjectOfType<TutorialView>() != null, 900);
            var tutorial = Object.FindObjectOfType<TutorialView>();
            Player.Program.RunUntil(() => tutorial.IsOpened, 60);
            return tutorial;
        }

        // The notifications slide offers its button only while NotificationScript says the device
        // is not registered; on Android it always is, and the action has been asked for.
        [Fact]
        public void NotificationsSlideAsksNotificationScript()
        {
            StartSky(true);
            var tutorial = Object.FindObjectOfType<TutorialView>();
            var slides = tutorial.GetComponentInChildren<TutorialSlideView>();
            slides.CurrentSlide = slides.slideData.Length - 1;
            Run(2);
            var slide = slides.GetComponentInChildren<TutorialSlide>(true);
            Assert.Equal("turn_on_notifications", slides.slideData[slides.CurrentSlide].ButtonAction);
            Assert.False(slide.Button.gameObject.activeSelf);
            Assert.True(NotificationScript.Instance.IsAskedForRegistration);
        }

        const string Experiment = "/_test/doc/couchdb.example/evrerel-app-experiments/open-greetingscreen-defaultAppID-free-google";

        // The greeting experiment's document picks the screen of the first start, and the pick
        // is kept; the multipage intro takes the background of the language's greeting style
        // (greeting_screen.json: German has the blurred one).
        [Fact]
        public void TheGreetingScreenFollowsTheExperiment()
        {
            Admin("PUT", Experiment, "{\"Behaviours\": [{\"Type\": \"Multipage\"}]}");
            Localization.activeLanguage = "de";
            Player.Program.Launch(() => Object.FindObjectOfType<IntroMultipage>()?.IsOpened ?? false, 900);
            var intro = Object.FindObjectOfType<IntroMultipage>();
            Assert.True(intro.IsOpened);
            Assert.Null(Object.FindObjectOfType<TutorialView>());
            Assert.Equal("Multipage", PlayerPrefs.GetString("OpenGreetingScreenExperiment_v1.Config"));
            Assert.True(intro.backgroundBlur.gameObject.activeSelf);
            Assert.False(intro.backgroundPicture.gameObject.activeSelf);
        }

        // The single-page intro: closing is offered once there is a place, taken here on the
        // location screen that the intro's own button opens; its purchase goes to the store, which
        // the unpaid billing leaves for sale; closing keeps the greeting seen, so the next start
        // shows none.
        [Fact]
        public void ClosingTheIntroKeepsTheGreetingSeen()
        {
            Admin("PUT", Experiment, "{\"Behaviours\": [{\"Type\": \"Single\"}]}");
            // Location not allowed yet: the intro starts without a place.
            EngineSettings.Set("promptPermissions", "ACCESS_FINE_LOCATION");
            Player.Program.Launch(() => Object.FindObjectOfType<IntroComposed>()?.IsOpened ?? false, 900);
            var intro = Object.FindObjectOfType<IntroComposed>();
            Assert.False(intro.closeButton.gameObject.activeSelf);
            Assert.False(intro.buyBundleButton.gameObject.activeSelf);

            Tap(intro.setCustomLocationButton);
            var places = Object.FindObjectOfType<LocationListPanel>();
            Assert.True(places.IsOpened);
            places.GetComponentInChildren<LocationList>().LocateClick();
            Assert.True(Player.Program.RunUntil(() => SkyCore.navigator.GetObserver().CurrentLocation.type == Location.Type.GPS, 300));
            Tap(places.GetComponentsInChildren<Button>().First(b => b.name == "BackButton"));
            Assert.False(places.IsOpened);

            var bundle = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.UnlockAndSkypack");
            Assert.True(Player.Program.RunUntil(() => bundle.SellPriceAvailable, 300));
            Tap(intro.buyBundleButton);
            Assert.True(Player.Program.RunUntil(() => bundle.ButtonState == StoreActionButtonState.Buy, 300));
            Assert.Contains("purchaseItem evrerel.unlockandskypack", BillingStandIn.Calls);
            Assert.False(StoreProvider.Instance.ItemBought("SWStore.UnlockAndSkypack"));

            Tap(intro.closeButton);
            Assert.False(intro.IsOpened);
            Assert.False(States.shouldShowTutorial);
            Assert.Equal(0, PlayerPrefs.GetInt("ShowTutorialRED"));

            StartSky(true);
            Assert.False(Object.FindObjectOfType<IntroComposed>()?.IsOpened ?? false);
        }
    }
}
