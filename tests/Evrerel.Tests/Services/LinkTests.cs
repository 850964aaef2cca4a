/*
 * Checks how the app catalogue maps URLs and names to apps, and how the market helpers build store
 * addresses. Installed packages and the launch intent are set through EngineSettings, and opened
 * addresses are read back from EngineLoop.OpenedUrls.
 */
using System;
using System.Linq;
using Evrerel.Service.Apps;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class LinkTests : ServicesFixture
    {
        [Fact]
        public void AppLinkGoesToTheInstalledAppsSchemeElseToTheMarketAndRateOpensTheStorePage()
        {
            EngineSettings.Set("installedPackages", "com.evrerel.planets");
            EngineSettings.Set("launchIntentData", "planets://object/mars");
            string opened = null;
            OpenURLManager.Instance.OpenedByURL += url => opened = url;
            // The launch intent reaches the program as an opened URL, which the test waits for.
            Assert.True(Player.Program.RunUntil(() => opened != null, 10));

            string url2;
            bool market;
            Assert.Equal("Planets", AppIds.Instance.AnalyzeURL(opened, out url2, out market).Name);
            Assert.Equal("planets2://object/mars", url2);
            Assert.False(market);
            // An installed app's URL is rewritten to the scheme its entry gives, is not a market
            // address and can be opened directly.
            Assert.True(OpenURLManager.Instance.CanOpenURL(url2));

            Assert.Equal("MoonPhase", AppIds.Instance.AnalyzeURL("moonphase://today", out url2, out market).Name);
            Assert.Equal("https://play.google.com/store/apps/details?id=com.evrerel.moonphase", url2);
            // An app that is not installed is sent to its store page instead, with market set.
            Assert.True(market);
            Assert.False(OpenURLManager.Instance.CanOpenURL("moonphase://today"));

            Market.OpenMarketToRate(Versions.BundleId);
            Market.OpenMarket("MoonPhase", true, "menu", "apps");
            // Opened addresses are recorded in order; the referrer's source and campaign are
            // URL-encoded into one parameter.
            Assert.Equal(new[] { "market://details?id=com.evrerel.skymap", "market://details?id=com.evrerel.moonphase&referrer=utm_source%3Dmenu%26utm_campaign%3Dapps" }, EngineLoop.OpenedUrls);
        }

        [Fact]
        public void UnknownSchemeIsNoAppAndAnUnknownNameSearchesThePublisher()
        {
            string url;
            bool market;
            Assert.Null(AppIds.Instance.AnalyzeURL("stellar://object/vega", out url, out market));
            Assert.Equal("stellar://object/vega", url);
            // An unknown scheme gives no app and returns the URL unchanged, not as a market
            // address.
            Assert.False(market);
            Assert.False(OpenURLManager.Instance.CanOpenURL("stellar://object/vega"));

            Market.OpenMarket("%EVREREL_APPS%");
            // The placeholder name opens a publisher search instead of a single app's page.
            Assert.Equal("market://search?q=pub:Evrerel%20Technology", EngineLoop.OpenedUrls.Single());
        }

        [Fact]
        public void CatalogueFromStreamingAssetsIsRefreshedFromTheServer()
        {
            // The non-public constructor gives a fresh catalogue instead of the shared instance.
            // It starts without Comets until the server's list arrives and raises AppListUpdated.
            var apps = (AppIds)Activator.CreateInstance(typeof(AppIds), true);
            Assert.Equal("skymap", apps.SelfScheme);
            Assert.Null(apps.AppByName("Comets"));
            bool updated = false;
            apps.AppListUpdated += () => updated = true;
            Assert.True(Player.Program.RunUntil(() => updated, 300));
            Assert.Equal("comets", apps.AppByName("Comets").Scheme);
        }
    }
}
