// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks): no link arrives unless a test raises one.
using System;

namespace Firebase.DynamicLinks
{
    public sealed class ReceivedDynamicLink
    {
        internal ReceivedDynamicLink(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
    }

    public sealed class ReceivedDynamicLinkEventArgs : EventArgs
    {
        internal ReceivedDynamicLinkEventArgs(ReceivedDynamicLink link)
        {
            ReceivedDynamicLink = link;
        }

        public ReceivedDynamicLink ReceivedDynamicLink { get; private set; }
    }

    public static class DynamicLinks
    {
        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;

        // For tests: a dynamic link opens the app; false when nobody listens.
        public static bool SimulateReceived(string url)
        {
            EventHandler<ReceivedDynamicLinkEventArgs> handler = DynamicLinkReceived;
            if (handler == null)
            {
                return false;
            }
            handler(null, new ReceivedDynamicLinkEventArgs(new ReceivedDynamicLink(new Uri(url, UriKind.RelativeOrAbsolute))));
            return true;
        }

        internal static void ResetStandIn()
        {
            DynamicLinkReceived = null;
        }
    }
}
