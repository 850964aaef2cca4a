/*
 * Declares an interstitial ad wrapper built on Google Mobile Ads event types. It has load, show,
 * refresh and destroy calls, loaded and requested flags, its ad unit string, and load, failure,
 * open, close and leave events.
 */
using System;

using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

using SimpleJSON;

namespace Evrerel.Service
{
  public interface IInterstitialAd
  {
    void Refresh();
    event EventHandler<EventArgs> OnAdLoaded;
    event EventHandler<InterstitialAdFailedToLoadEventArgs> OnAdFailedToLoad;
    event EventHandler<EventArgs> OnAdOpening;
    event EventHandler<EventArgs> OnAdClosed;
    event EventHandler<EventArgs> OnAdLeavingApplication;

    void LoadAd();
    bool IsLoaded { get; }
    bool IsRequested { get; }

    string AdUnit { get; }

    void Show();
    void Destroy();
  }
}
