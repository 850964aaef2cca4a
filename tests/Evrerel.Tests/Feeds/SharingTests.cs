using System.Collections.Generic;
using Evrerel.Share;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Feeds
{
    public class SharingTests
    {
        public SharingTests()
        {
            EngineLoop.Reset();
            SdkStandIns.StandIns.ResetAll();
        }

        [Fact]
        public void SharedTextAndMailAreRecordedAndTheirResultsComeBackByMode()
        {
            var results = new List<string>();
            Sharing.SharingFinished finished = (mode, result) => results.Add(mode + " " + result);
            // Sharing.Instance outlives the test, so the finally block takes the handler off
            // again.
            Sharing.Instance.onSharingFinished += finished;
            try
            {
                Sharing.Instance.ShareActivity("Saturn and its rings", "A picture of the sky", "http://gallery.example/media/saturnrings", "#sky", null, "text/plain");
                // The result is set between the two calls, so only the e-mail share reports
                // Cancelled.
                SharingPluginStandIn.Result = (int)Sharing.SharingResult.Cancelled;
                Sharing.Instance.ShareEmail("Rated 2/5", "/tmp/log.txt", "Feedback", "support@helpdesk.example");
                // The results come back through the loop, and up to ten frames give both of them
                // time to arrive.
                Player.Program.RunUntil(() => results.Count == 2, 10);

                Assert.Equal(new[] { "Activity Success", "Email Cancelled" }, results);
                var mail = SharingPluginStandIn.Shared[1];
                // The e-mail share records the attachment path under ImagePath.
                Assert.Equal(new[] { "Feedback", "support@helpdesk.example", "/tmp/log.txt" }, new[] { mail.Subject, mail.Recipient, mail.ImagePath });
                Assert.Equal("http://gallery.example/media/saturnrings", SharingPluginStandIn.Shared[0].Url);
            }
            finally
            {
                Sharing.Instance.onSharingFinished -= finished;
            }
        }
    }
}
