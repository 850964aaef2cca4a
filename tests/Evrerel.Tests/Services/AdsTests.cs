/*
 * Runs the ad flow against a remote config from the test server. The config carries ad rules, and
 * the sky's start loads one interstitial per rule. The tests check when TryToShowInterstitial
 * shows an ad, skips it, or goes through the ads panel. InterstitialAd counts load requests and
 * shows, and the assertions read those counts.
 */
using System;
using System.Globalization;
using Evrerel.Interface;
using Evrerel.Service;
using Evrerel.StarWalk;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class AdsTests : ServicesFixture
    {
        static string Rule(string id, float probability, string delay, bool usePanel = false)
        {
            // Braces are doubled for string.Format, and the delay comes in as a ready JSON member
            // so a rule can use seconds or percents. InvariantCulture keeps a decimal point in the
            // probability. Rule("A", 0.5f, d) gives adID A, probability 0.5 and unit unit-A.
            return string.Format(CultureInfo.InvariantCulture, "{{\"adID\": \"{0}\", \"adProbability\": {1}, {2}, \"adUnits\": [{{\"type\": \"google\", \"value\": \"unit-{0}\", \"unitID\": \"google\", \"usePanel\": {3}}}]}}", id, probability, delay, usePanel ? "true" : "false");
        }

        // The rules come with the remote config; the UI root's start loads one ad for each rule.
        AdsScript StartAds(params string[] rules)
        {
            EngineSettings.Set("adsFill", "true");
            // The config holds the panel show time and the rule list, each as the only variant
            // with weight 1.
            Admin("PUT", "/_test/doc/couchdb.config.example/app-config/defaultAppID-free-google",
                "{\"ads_panel_show_time\": {\"version\": \"1\", \"variants\": [{\"variant_value\": 3, \"variant_weight\": 1}]}, " +
                "\"ads_config_json\": {\"version\": \"1\", \"variants\": [{\"variant_value\": [" + string.Join(",", rules) + "], \"variant_weight\": 1}]}}");
            var ads = StartSky().ads;
            // Waiting for one load request per rule means every rule's ad is loaded before the
            // test tries to show one.
            Assert.True(Player.Program.RunUntil(() => InterstitialAd.LoadRequests == rules.Length, 300));
            Player.Program.RunUntil(null, 2);
            return ads;
        }

        [Fact]
        public void TapShowsAnInterstitialOnlyWhenTheDelayAndSessionLengthAllow()
        {
            // Saved, as the start of the scene reloads the PlayerPrefs.
            PlayerPrefs.SetFloat("MediumSession", 1000000f);
            PlayerPrefs.Save();
            // SelectObject has no delay. Video's million seconds cannot pass during the test.
            // Image's percent delay is taken against the medium session set above.
            var ads = StartAds(Rule("SelectObject", 1, "\"adDelayInSeconds\": 0"), Rule("Video", 1, "\"adDelayInSeconds\": 1000000"), Rule("Image", 1, "\"adDelayInPercents\": 0.5"));

            ads.TurnVideo();
            ads.TurnImage();
            // Turning video and image shows nothing, because their delays are not met.
            Assert.Equal(0, InterstitialAd.ShowCount);
            ads.TryToShowInterstitial("SelectObject");
            // With probability 1 and no delay, SelectObject shows at once.
            Assert.Equal(1, InterstitialAd.ShowCount);
            // The shown ad closes and the next one is loaded in its place.
            Assert.True(Player.Program.RunUntil(() => InterstitialAd.LoadRequests == 4, 10));

            // Leaving the app averages this session into the medium session length.
            EngineLoop.Pause(true);
            // The saved value of one million drops below 900000 once this short session is
            // averaged in.
            Assert.True(PlayerPrefs.GetFloat("MediumSession", 0) < 900000f);
        }

        [Fact]
        public void ZeroProbabilityNeverShowsTheLoadedAd()
        {
            var ads = StartAds(Rule("SelectObject", 0, "\"adDelayInSeconds\": 0"));
            for (int i = 0; i < 20; i++)
                ads.TryToShowInterstitial("SelectObject");
            Assert.Equal(0, InterstitialAd.ShowCount);
            // With probability 0, twenty tries show nothing, and since nothing was shown no
            // further ad is requested.
            Assert.Equal(1, InterstitialAd.LoadRequests);
        }
    
        [Fact]
        public void AdsPanelCountsDownAndClosesOrForcesTheAdOnItsButton()
        {
            // usePanel sends the ad through the countdown panel first.
            var ads = StartAds(Rule("SelectObject", 1, "\"adDelayInSeconds\": 0", true));

            ads.TryToShowInterstitial("SelectObject");
            var panel = SkyCore.interfaceScript.GetComponentInChildren<AdsPanel>();
            Assert.True(panel.IsOpening);
            for (int i = 0; i < 2; i++)
                EngineLoop.Tick(1f);
            Assert.True(panel.IsOpened);
            EngineLoop.Tick(1f);
            // The panel show time in the config is 3: after two ticks the panel is open and the
            // third starts its closing.
            Assert.True(panel.IsClosing);
            Assert.True(Player.Program.RunUntil(() => panel.IsClosed, 30));
            // A panel that closes on its own shows no ad.
            Assert.Equal(0, InterstitialAd.ShowCount);

            ads.TryToShowInterstitial("SelectObject");
            Player.Program.RunUntil(() => panel.IsOpened, 30);
            // Pressing the panel's button shows the ad before the countdown ends.
            panel.GetComponentInChildren<Button>().OnButtonClick(panel.GetComponentInChildren<Button>());
            Assert.Equal(1, InterstitialAd.ShowCount);
            Assert.True(Player.Program.RunUntil(() => panel.IsClosed, 30));
        }
    }
}
