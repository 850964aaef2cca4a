/*
 * Wraps a Google Mobile Ads interstitial behind IInterstitialAd, raising each of its events again
 * with this wrapper as sender and turning load failures into InterstitialAdFailedToLoadEventArgs
 * that carry the message. One ad instance is held at a time. Create replaces it and moves the
 * handlers over, so only the current ad reports. LoadAd marks it requested until the next
 * replacement.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

namespace Evrerel.Service
{
	public class GoogleInterstitialAd : IInterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<InterstitialAdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<System.EventArgs> OnAdLeavingApplication;
		
		public bool IsLoaded { get { return ad != null && ad.IsLoaded (); } }
		/// <summary>
		/// Stays true from LoadAd until Refresh, even after a failed load or a closed ad.
		/// </summary>
		public bool IsRequested { get { return ad != null && isRequested; } }

		InterstitialAd ad;
		bool isRequested;

		public string AdUnit { get; private set; }

		public GoogleInterstitialAd(string adUnit)
		{
			AdUnit = adUnit;
			Create();
		}

		/// <summary>
		/// Handlers are removed from the old ad before it is destroyed, so it can no longer raise
		/// this wrapper's events.
		/// </summary>
		void Create()
		{
			isRequested = false;
			if (ad != null)
			{
				ad.OnAdClosed -= AdClosed;
				ad.OnAdFailedToLoad -= AdFailedToLoad;
				ad.OnAdOpening -= AdOpening;
				ad.OnAdLoaded -= AdLoaded;
				ad.OnAdLeavingApplication -= AdLeavingApplication;
				ad.Destroy();
			}
			ad = new InterstitialAd(AdUnit);
			ad.OnAdClosed += AdClosed;
			ad.OnAdFailedToLoad += AdFailedToLoad;
			ad.OnAdOpening += AdOpening;
			ad.OnAdLoaded += AdLoaded;
			ad.OnAdLeavingApplication += AdLeavingApplication;
		}
		
		public void Destroy()
		{
			// The field keeps the destroyed ad; only Refresh builds a new one.
			if (ad != null)
				ad.Destroy();
		}

		public void LoadAd()
		{
			if (ad != null)
			{
				isRequested = true;
				// Each load sends a default request built with no extra options.
				ad.LoadAd (new AdRequest.Builder ().Build ());
			}
		}
		
		public void Show()
		{
			if (ad != null)
				ad.Show ();
		}
		
		/// <summary>
		/// Creates a new ad and resets IsRequested; the previous ad is destroyed first.
		/// </summary>
		public void Refresh()
		{
			Create();
		}
		
		public void AdFailedToLoad(object sender, AdFailedToLoadEventArgs args) 
		{
			if (OnAdFailedToLoad != null)
			{
				// Only the message is copied from the SDK's failure arguments.
				var googleInterstitialAdFailedToLoadEventArgs = new InterstitialAdFailedToLoadEventArgs
				{
					Message = args.Message
				};
				OnAdFailedToLoad (this, googleInterstitialAdFailedToLoadEventArgs);
			}
		}
		
		public void AdLoaded(object sender, EventArgs args) 
		{
			if (OnAdLoaded != null)
			{
				OnAdLoaded (this, new EventArgs ());
			}
		}
		
		public void AdClosed(object sender, EventArgs args) 
		{
			if (OnAdClosed != null)
			{
				OnAdClosed (this, new EventArgs ());
			}
		}
		
		public void AdOpening(object sender, EventArgs args) 
		{
			if (OnAdOpening != null)
			{
				OnAdOpening (this, new EventArgs ());
			}
		}

		public void AdLeavingApplication(object sender, EventArgs args) 
		{
			if (OnAdLeavingApplication != null)
			{
				OnAdLeavingApplication (this, new EventArgs ());
			}
		}
	}
}
