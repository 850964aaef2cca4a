// Stand-in for the app's Android sharing plugin (com.vitotechnology.plugin.SharingPlugin): the share sheet, e-mail and the picture gallery.
using System.Collections.Generic;

namespace SdkStandIns.Android
{
    // Nothing leaves the device: each request is recorded in Shared and answered through
    // UnitySendMessage to the object named in the call, with Sharing<Mode>Callback and the result
    // code Result (0, success, unless a test sets another).
    [JavaClass("com.vitotechnology.plugin.SharingPlugin")]
    public static class SharingPluginStandIn
    {
        public sealed class Share
        {
            public string Mode;
            public string Text;
            public string Subject;
            public string Url;
            public string Tag;
            public string Album;
            public string Recipient;
            public string ImagePath;
            public string MimeType;
        }

        // For tests: what was shared, in order.
        public static readonly List<Share> Shared = new List<Share>();

        public static int Result;

        public static void ShareEmail(string callbackObject, string text, string attachmentPath, string subject, string recipient)
        {
            Record(callbackObject, new Share { Mode = "Email", Text = text, ImagePath = attachmentPath, Subject = subject, Recipient = recipient });
        }

        public static void ShareActivity(string callbackObject, string text, string subject, string url, string tag, string imagePath, string mimeType)
        {
            Record(callbackObject, new Share { Mode = "Activity", Text = text, Tag = tag, Subject = subject, Url = url, ImagePath = imagePath, MimeType = mimeType });
        }

        public static void ShareTwitter(string callbackObject, string text)
        {
            Record(callbackObject, new Share { Mode = "Twitter", Text = text });
        }

        public static void ShareFacebook(string callbackObject, string text)
        {
            Record(callbackObject, new Share { Mode = "Facebook", Text = text });
        }

        public static void SaveImageToGallery(string callbackObject, string title, string description, string album, string imagePath)
        {
            Record(callbackObject, new Share { Mode = "Gallery", Text = title, Subject = description, Album = album, ImagePath = imagePath });
        }

        static void Record(string callbackObject, Share share)
        {
            lock (Shared)
            {
                Shared.Add(share);
            }
            UnityPlayerStandIn.UnitySendMessage(callbackObject, "Sharing" + share.Mode + "Callback", Result.ToString());
        }

        static void ResetStandIn()
        {
            lock (Shared)
            {
                Shared.Clear();
            }
            Result = 0;
        }
    }
}
