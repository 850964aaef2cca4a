using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evrerel.Interface;
using Evrerel.Service;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class RateAndAlertTests : ServicesFixture
    {
        // A launch is a new process: the version check is made afresh from the saved preferences.
        static void NextLaunch()
        {
            Reset(typeof(Versions), "isNewVersionLaunch", null);
        }

        static RateNotificationCenter LaunchRateCenter()
        {
            NextLaunch();
            var center = new RateNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-rate");
            Assert.True(Player.Program.RunUntil(() => File.Exists(Path.Combine(Utils.persistentDataPath, "RateRules.json")), 300));
            return center;
        }

        static ServerNotificationCenter LaunchServerCenter()
        {
            var center = new ServerNotificationCenter(AppIdentifier.ApplicationIdentifier, "http://couchdb.example/evrerel-notifications");
            Assert.True(Player.Program.RunUntil(() => File.Exists(Path.Combine(Application.temporaryCachePath, "action-message-star-party")), 300));
            Player.Program.RunUntil(null, 2);
            return center;
        }

        // The interface's alert manager with its panel manager and alert views, as the scene holds them.
        static AlertManager StartAlertManager()
        {
            var ui = new GameObject("Interface");
            ui.SetActive(false);
            var panels = new GameObject("PanelManager").AddComponent<PanelManager>();
            panels.transform.SetParent(ui.transform);
            var alerts = ui.AddComponent<AlertManager>();
            Set(alerts, "_panelManager", panels);
            Set(alerts, "_okPrefab", Resources.Load<GameObject>("Prefabs/Interface/Alerts/AlertOk").GetComponent<Alert>());
            Set(alerts, "_okCancelPrefab", Resources.Load<GameObject>("Prefabs/Interface/Alerts/AlertOkCancel").GetComponent<Alert>());
            Set(alerts, "_ratePrefab", Resources.Load<GameObject>("Prefabs/Interface/Alerts/Rate").GetComponent<Alert>());
            alerts._parentTransform = ui.transform;
            ui.SetActive(true);
            Player.Program.RunUntil(null, 2);
            return alerts;
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static void Click(Button button)
        {
            button.OnButtonClick(button);
        }

        [Fact]
        public void DueRatePromptIsShownAtLaunchAndTheStarAnswerOpensTheStoreOrTheSupportMail()
        {
            Dispatcher.Instance.Ensure();
            LaunchRateCenter();
            LaunchRateCenter();
            NextLaunch();
            var alerts = StartAlertManager();
            Assert.True(alerts.IsAlertOpened);
            Assert.Equal("Rate", alerts.OkCancel.type);
            Click(alerts.OkCancel.buttonCancel);
            Assert.Equal("Ignore", alerts.RateCenter.ActiveRuleString);

            // Two stars of five, with the server's filtering on: a mail to support, not the store.
            alerts.ShowRate();
            Player.Program.RunUntil(null, 2);
            var rate = (Rate)alerts.RateView;
            Click(rate.stars[1]);
            Click(rate.buttonOk);
            var mail = SharingPluginStandIn.Shared.Single();
            Assert.Equal("Email", mail.Mode);
            Assert.Equal("support@helpdesk.example", mail.Recipient);
            Assert.Equal(Localization.Localize("RATE_MAIL_SUBJECT"), mail.Subject);
            Assert.Contains(Device.GetDeviceDescription(), mail.Text);
            Player.Program.RunUntil(null, 2);
            Assert.Equal("Feedback", alerts.RateCenter.ActiveRuleString);
            Assert.Empty(EngineLoop.OpenedUrls);

            Player.Program.RunUntil(() => !alerts.IsAnyAnimating, 30);
            alerts.ShowRate();
            Player.Program.RunUntil(null, 2);
            Click(rate.stars[4]);
            Click(rate.buttonOk);
            Assert.Equal("market://details?id=" + Versions.BundleId, EngineLoop.OpenedUrls.Single());
            Assert.Equal("Like", alerts.RateCenter.ActiveRuleString);
        }

        [Fact]
        public void RatePromptIsDueAfterTheRulesLaunchesOnlyAtItsTriggers()
        {
            Assert.False(LaunchRateCenter().AvailableToShow("launch"));
            Assert.False(LaunchRateCenter().AvailableToShow("launch"));

            var center = LaunchRateCenter();
            Assert.True(center.filteringEnabled);
            Assert.False(center.AvailableToShow("gallery"));
            Assert.True(center.AvailableToShow("info"));
            bool shown = false;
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
            ServerNotificationCenter.NotificationAction show = (id, t, text, ok, cancel, who) => { title = t; answer = who; };

            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
            Assert.True(LaunchServerCenter().TryShowAlert("launch", show));
            Assert.Equal("Star party", title);
            answer("ButtonOk");
            Assert.Contains("https://news.example/star-party", EngineLoop.OpenedUrls);

            Assert.False(LaunchServerCenter().TryShowAlert("launch", show));
        }
    }
}
