/*
 * Tests the rate prompt center and the server message center across simulated launches. NextLaunch
 * saves preferences and clears the version check, so each new center counts as a new launch. Each
 * Launch helper builds a center and waits until its rules file or message action file has been
 * downloaded. With the test server's rules, both the rate prompt and the star party message are
 * due on the third launch. The user's answers move the rate center's active rule to Ignore,
 * Feedback or Like.
 */
using System;
using System.IO;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Service;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class RateAndAlertTests : ServicesFixture
    {
        // A launch is a new process: the last one saved its preferences, and the version check is
        // made afresh from them.
        static void NextLaunch()
        {
            PlayerPrefs.Save();
            // Clearing the cached isNewVersionLaunch makes Versions work it out again from the
            // saved preferences.
            Reset(typeof(Versions), "isNewVersionLaunch", null);
        }

        static RateNotificationCenter LaunchRateCenter()
        {
            NextLaunch();
            var center = new RateNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-rate");
            // The center is used only once RateRules.json exists in persistent data; the wait has
            // a limit of 300.
            Assert.True(Player.Program.RunUntil(() => File.Exists(Path.Combine(Utils.persistentDataPath, "RateRules.json")), 300));
            return center;
        }

        static ServerNotificationCenter LaunchServerCenter()
        {
            var center = new ServerNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-notifications");
            // Waits for the star party message's action file, then runs two more times before the
            // center is used.
            Assert.True(Player.Program.RunUntil(() => File.Exists(Path.Combine(Application.temporaryCachePath, "action-message-star-party")), 300));
            Player.Program.RunUntil(null, 2);
            return center;
        }

        static void Click(Button button)
        {
            // Calls the button's handler directly, without going through input.
            button.OnButtonClick(button);
        }

        [Fact]
        public void DueRatePromptIsShownAtLaunchAndTheStarAnswerOpensTheStoreOrTheSupportMail()
        {
            Dispatcher.Instance.Ensure();
            // Two launches with a center count as launches one and two, and NextLaunch then makes
            // StartSky the third, where the prompt is due.
            LaunchRateCenter();
            LaunchRateCenter();
            NextLaunch();
            var alerts = StartSky().AlertManager;
            Assert.True(alerts.IsAlertOpened);
            Assert.Equal("Rate", alerts.OkCancel.type);
            Click(alerts.OkCancel.buttonCancel);
            // Cancel makes Ignore the active rule.
            Assert.Equal("Ignore", alerts.RateCenter.ActiveRuleString);

            // Two stars of five, with the server's filtering on: a mail to support, not the store.
            alerts.ShowRate();
            // ShowRate opens the prompt again by hand, and two runs pass before its stars are
            // clicked.
            Player.Program.RunUntil(null, 2);
            var rate = (Rate)alerts.RateView;
            // stars is zero-based: index 1 is the second star, so the rating is 2 of 5, which
            // appears as (2/5) in the subject.
            Click(rate.stars[1]);
            Click(rate.buttonOk);
            var mail = SharingPluginStandIn.Shared.Single();
            Assert.Equal("Email", mail.Mode);
            Assert.Equal("support@helpdesk.example", mail.Recipient);
            Assert.Equal(Application.productName + " feedback (2/5)", mail.Subject);
            Assert.StartsWith("My rating: 2/5.", mail.Text);
            // The mail body also carries the device description after the rating line.
            Assert.Contains(Device.GetDeviceDescription(), mail.Text);
            Player.Program.RunUntil(null, 2);
            Assert.Equal("Feedback", alerts.RateCenter.ActiveRuleString);
            // With filtering on, a low rating opens no URL.
            Assert.Empty(EngineLoop.OpenedUrls);

            // Waits, with a limit of 30, for the alert animations to end before the prompt is
            // shown again.
            Player.Program.RunUntil(() => !alerts.IsAnyAnimating, 30);
            alerts.ShowRate();
            Player.Program.RunUntil(null, 2);
            // Index 4 is the fifth star, a 5/5 rating, which opens the store page for
            // Versions.BundleId and makes Like the active rule.
            Click(rate.stars[4]);
            Click(rate.buttonOk);
            Assert.Equal("market://details?id=" + Versions.BundleId, EngineLoop.OpenedUrls.Single());
            Assert.Equal("Like", alerts.RateCenter.ActiveRuleString);
        }

        [Fact]
        public void RatePromptIsDueAfterTheRulesLaunchesOnlyAtItsTriggers()
        {
            // Launches one and two: the prompt is not yet due.
            Assert.False(LaunchRateCenter().AvailableToShow("launch"));
            Assert.False(LaunchRateCenter().AvailableToShow("launch"));

            var center = LaunchRateCenter();
            Assert.True(center.filteringEnabled);
            // On the third launch the prompt is due at the location and launch triggers, but not
            // at gallery.
            Assert.False(center.AvailableToShow("gallery"));
            Assert.True(center.AvailableToShow("location"));
            bool shown = false;
            // TryShow runs the given action and returns true when the prompt is due.
            Assert.True(center.TryShow("launch", () => shown = true));
            Assert.True(shown);

            // A liked app is never asked again.
            center.ChangeState(RateNotificationCenter.UserActionType.Like);
            Assert.False(LaunchRateCenter().AvailableToShow("launch"));
        }

        [Fact]
        public void ServerMessageShowsOnceItsCountAllowsAndOkOpensItsUrl()
        {
            string title = null;
            Action<string> answer = null;
            // The delegate keeps the title and the answer callback, so the test can answer as the
            // user would.
            ServerNotificationCenter.NotificationAction show = (id, t, text, ok, cancel, who) => { title = t; answer = who; };

            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
            // The message is shown only on the third launch, as its count allows.
            Assert.True(LaunchServerCenter().TryShowAlert("launch", show));
            Assert.Equal("Star party", title);
            // Answering ButtonOk opens the message's action URL.
            answer("ButtonOk");
            Assert.Contains("https://news.example/star-party", EngineLoop.OpenedUrls);

            // Once shown, the message does not come back at the next launch.
            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
        }
    }
}
