// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks): no link arrives unless a test raises one.
using System;

namespace Firebase.DynamicLinks
{
    /// <summary>
    /// Nothing here raises DynamicLinkReceived, unlike Firebase; ResetStandIn just clears its
    /// handlers.
    /// </summary>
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

        internal static void ResetStandIn()
        {
            DynamicLinkReceived = null;
        }
    }
}
