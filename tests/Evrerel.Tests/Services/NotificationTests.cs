using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class NotificationTests : ServicesFixture
    {
        [Fact]
        public void OfferReminderIsScheduledOpenedAndCancelledAndAnOpenedPushReachesTheHandler()
        {
            var script = NotificationScript.Instance;
            var device = UTNotifications.Manager.Instance;
            // Each handler keeps its latest arguments here, so later asserts can read the payload
            // dictionary.
            NotificationEventArgs local = null, remote = null;
            script.OnLocalNotificationReceived += (sender, e) => local = e;
            script.OnRemoteNotificationReceived += (sender, e) => remote = e;

            var fireDate = DateTime.UtcNow.AddHours(3);
            // The user-info dictionary carries the offer ID that both the click and the persisted
            // copy must return.
            var reminder = new NotificationScript.LocalNotification(fireDate, "The offer ends today", "Offer", new Dictionary<string, string> { { "LimitedTimeOfferID", "0" } });
            script.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification> { reminder });
            var scheduled = Assert.Single(device.Scheduled);
            Assert.True(reminder.Id > 0);
            Assert.Equal(reminder.Id, scheduled.Id);
            // The device side holds local time, so the UTC fire date three hours ahead is compared
            // after ToLocalTime.
            Assert.Equal(fireDate.ToLocalTime(), scheduled.TriggerDateTime);
            Assert.Equal("The offer ends today", scheduled.Text);

            // The schedule outlives the launch: a new script reads it back from its file.
            EngineLoop.Reset();
            // Subscribe again on the instance read after the reset; the earlier handlers belong to
            // the old script.
            script = NotificationScript.Instance;
            script.OnLocalNotificationReceived += (sender, e) => local = e;
            script.OnRemoteNotificationReceived += (sender, e) => remote = e;
            var kept = Assert.Single(script.ScheduledLocalNotifications);
            Assert.Equal("0", kept.UserInfo["LimitedTimeOfferID"]);

            // The click uses the id assigned at scheduling, which still matches because the copy
            // read from the file kept it.
            Assert.True(device.SimulateClick(reminder.Id));
            Assert.Equal("0", local.dict["LimitedTimeOfferID"]);

            // Cancels through the copy read back from the file rather than the original object,
            // and the schedule must still end up empty.
            script.CancelLocalNotifications(new List<NotificationScript.LocalNotification> { kept });
            Assert.Empty(script.ScheduledLocalNotifications);

            Assert.True(OneSignal.SimulateNotificationOpened("Eclipse", "Tonight", new Dictionary<string, object> { { "url", "self://news/eclipse" } }));
            Assert.Equal("self://news/eclipse", remote.dict["url"]);
        }
    }
}
