// Stand-in for Google Mobile Ads (GoogleMobileAds.Api AdFailedToLoadEventArgs, CustomNativeEventArgs): event arguments.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}
