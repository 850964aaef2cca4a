using Evrerel.Share;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Services
{
    public class ShareTests : ServicesFixture
    {
        [Fact]
        public void TextPictureAndMailReachTheShareSheetWithTheCodesSubjectTextAndAttachment()
        {
            var ui = StartSky();
            ui.Share("Jupiter tonight", null);
            ui.Share("Orion", "/photos/orion.jpg");
            // RateResultWithValue(1, true) produces the third share, an Email whose subject ends
            // in (1/5).
            ui.AlertManager.RateResultWithValue(1, true);

            var shared = SharingPluginStandIn.Shared;
            Assert.Equal(3, shared.Count);
            // The expected subject is the share table's EmailSubject with %APP_NAME% replaced by
            // the product name.
            string subject = Localization.Localize("EmailSubject", "share").Replace("%APP_NAME%", Application.productName);
            Assert.Equal(new[] { "Activity", "Jupiter tonight", subject, null, "text/plain" }, new[] { shared[0].Mode, shared[0].Text, shared[0].Subject, shared[0].ImagePath, shared[0].MimeType });
            // A .jpg path gives image/jpeg, while the share without an image gave text/plain.
            Assert.Equal(new[] { "Orion", "/photos/orion.jpg", "image/jpeg" }, new[] { shared[1].Text, shared[1].ImagePath, shared[1].MimeType });
            Assert.Equal(new[] { "Email", Application.productName + " feedback (1/5)", "support@helpdesk.example" }, new[] { shared[2].Mode, shared[2].Subject, shared[2].Recipient });
            Assert.StartsWith("My rating: 1/5.", shared[2].Text);
        }
    }
}
