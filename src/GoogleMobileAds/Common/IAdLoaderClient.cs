/*
 * Declares an ad loader that loads from an AdRequest and reports either a failure or a custom
 * native template ad through events.
 */
using System;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
  public interface IAdLoaderClient
  {
    event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
    event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

    void LoadAd(AdRequest request);
  }
}
