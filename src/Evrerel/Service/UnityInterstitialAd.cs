/*
 * Stands in for an interstitial ad that only stores its ad unit. Every method here is empty, and
 * none of the events is raised by this class.
 */
using System;
using UnityEngine;

namespace Evrerel.Service
{
    public class UnityInterstitialAd : IInterstitialAd
    {
        public UnityInterstitialAd(string adUnit)
        {
            AdUnit = adUnit;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<InterstitialAdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Because this is always false, InterstitialWaterfall.Show never picks this ad, and it
        /// never counts toward the waterfall's IsLoaded or AdUnit.
        /// </summary>
        public bool IsLoaded { get { return false; } }
        /// <summary>
        /// Because this is always true, InterstitialWaterfall.LoadAd filters this ad out, so the
        /// waterfall never calls its LoadAd.
        /// </summary>
        public bool IsRequested { get { return true; } } // We always assume that we have already requested Unity Ad.

        public string AdUnit { get; private set; }

        public void Destroy()
        {
        }

        public void LoadAd()
        {
        }

        public void Show()
        {
        }

        public void Refresh()
        {
        }

        public void AdFailedToLoad(object sender, EventArgs args)
        {
        }

        public void AdLoaded(object sender, EventArgs args)
        {
        }

        public void AdClosed(object sender, EventArgs args)
        {
        }

        public void AdOpening(object sender, EventArgs args)
        {
        }

        public void AdLeavingApplication(object sender, EventArgs args)
        {
        }
    }
}
