using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Service
{
    // This is a simple ad reloading and waterfall system, that represents all used ads as a single ad.
    // An ad that has been shown or has failed to load is only loaded again after Refresh().

    // In case a specific ad unit is provided, it will be shown regardless of waterfall order.

    public class InterstitialWaterfall : IInterstitialAd
    {
        // List of ads loaded in waterfall order.
        readonly List<IInterstitialAd> ads;

        // Dictionary keeping track whether each ad has failed.
        Dictionary<IInterstitialAd, bool> fails;

        /// <summary>
        /// Wraps the given sources as one ad; list order is waterfall priority, so earlier sources
        /// win in Show() and AdUnit.
        /// </summary>
        public InterstitialWaterfall(IEnumerable<IInterstitialAd> adsList)
        {
            // Copied once, so later changes to the passed sequence do not reach the waterfall.
            ads = adsList.ToList();
            fails = new Dictionary<IInterstitialAd, bool>();

            // Every source starts unfailed; Dictionary.Add throws if the same instance appears
            // twice in the list.
            foreach (var ad in ads)
                fails.Add(ad, false);

            // Load, open, close and leave-app are forwarded outward; a load failure only marks the
            // source and is never raised on OnAdFailedToLoad.
            ads.ForEach(x =>
            {
                x.OnAdLoaded += AdLoaded;
                x.OnAdFailedToLoad += AdFailedToLoad;
                x.OnAdOpening += AdOpening;
                x.OnAdClosed += AdClosed;
                x.OnAdLeavingApplication += AdLeavingApplication;
            });
        }

        public bool IsLoaded
        {
            get { return ads != null && ads.Any(x => x.IsLoaded); }
        }

        public bool IsRequested
        {
            // Always true; the waterfall never reports itself as awaiting a request.
            get { return true; }
        }

        public string AdUnit
        {
            get
            {
                // Same choice as the no-argument Show(), so this names the unit that would be
                // shown.
                var loadedAd = ads.FirstOrDefault(x => x.IsLoaded);
                return loadedAd != null ? loadedAd.AdUnit : null;
            }
        }

        // Callbacks forwarded from all ads.
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<InterstitialAdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;
        public event Action<string> OnShowAd;

        public void Destroy()
        {
            if (ads != null)
            {
                ads.ForEach(x => x.Destroy());
            }
        }

        public void LoadAd()
        {
            // A source marked failed, or one already loaded or requested, is skipped until
            // Refresh() clears its mark.
            if (ads == null) return;

            // Only load ads that have not failed before and are neither loaded nor requested:
            var notFailedAds = ads
                .Where(x => !IsFailed(x) == true)
                .Where(x => !x.IsLoaded && !x.IsRequested).ToList();

            Debug.Log("ADS: loading " + notFailedAds.Count + " ads");

            notFailedAds.ForEach(x => x.LoadAd());
        }

        // Show first loaded ad in waterfall order.
        public void Show()
        {
            // An empty ad unit selects by waterfall order rather than by unit.
            Show(string.Empty);
        }

        public void Show(string adUnit)
        {
            if (ads == null) return;

            if (string.IsNullOrEmpty(adUnit))
            {
                // If ad unit is NOT provided, get the first ad in waterfall order:
                Show(ads.FirstOrDefault(x => x.IsLoaded));
            }
            else
            {
                // If ad unit IS provided, get the first ad that matches adUnit:
                Show(ads.FirstOrDefault(x => x.AdUnit.Equals(adUnit) && x.IsLoaded));
            }
        }

        /// <summary>
        /// A shown source is marked failed on purpose, so LoadAd() leaves it alone until Refresh().
        /// </summary>
        void Show(IInterstitialAd adToShow)
        {
            if (adToShow == null) return;

            Debug.Log("ADS: Ad " + adToShow.GetType() + " " + adToShow.AdUnit + " showing.");

            adToShow.Show();

            // The mark is set even if the source does not actually display.
            if (fails.ContainsKey(adToShow)) fails[adToShow] = true;
            // OnShowAd fires after the source's Show() returns.
            if (OnShowAd != null) OnShowAd(adToShow.AdUnit);
        }

        // In case of ad fail (no fill, network error, etc), mark the fails dictionary with `true`:
        public void AdFailedToLoad(object sender, InterstitialAdFailedToLoadEventArgs args)
        {
            Debug.Log(string.Format("ADS: Ad {0} {1} failed to load. Message: [{2}]",
                (sender as IInterstitialAd).GetType(),
                (sender as IInterstitialAd).AdUnit,
                args.Message));

            // Only the dictionary is updated; the failure is not forwarded to subscribers.
            var ad = sender as IInterstitialAd;
            if (ads == null) return;
            if (ad == null) return;

            if (fails.ContainsKey(ad)) fails[ad] = true;
        }

        public void AdLoaded(object sender, EventArgs args)
        {
            Debug.Log("ADS: Ad " + (sender as IInterstitialAd).GetType() + " " + (sender as IInterstitialAd).AdUnit + " loaded.");

            if (OnAdLoaded != null) OnAdLoaded(sender, args);
        }

        public void AdClosed(object sender, EventArgs args)
        {
            Debug.Log("ADS: Ad " + (sender as IInterstitialAd).GetType() + " " + (sender as IInterstitialAd).AdUnit + " closed.");

            if (OnAdClosed != null) OnAdClosed(sender, args);
        }

        public void AdOpening(object sender, EventArgs args)
        {
            Debug.Log("ADS: Ad " + (sender as IInterstitialAd).GetType() + " " + (sender as IInterstitialAd).AdUnit + " opening.");

            if (OnAdOpening != null) OnAdOpening(sender, args);
        }

        public void AdLeavingApplication(object sender, EventArgs args)
        {
            Debug.Log("ADS: Ad " + (sender as IInterstitialAd).GetType() + " " + (sender as IInterstitialAd).AdUnit + " leaving app.");

            if (OnAdLeavingApplication != null) OnAdLeavingApplication(sender, args);
        }

        /// <summary>
        /// Refreshes only sources marked failed (including already shown ones) and clears their
        /// marks so the next LoadAd() requests them again.
        /// </summary>
        public void Refresh()
        {
            Debug.Log("ADS: refreshing ads");

            ads
                .Where(x => IsFailed(x) == true)
                .ToList()
                .ForEach(x =>
                {
                    x.Refresh();
                    fails[x] = false;
                });
        }

        /// <summary>
        /// Null when the source was never registered, so both "not failed" and "unknown" read as
        /// not failed in LoadAd().
        /// </summary>
        bool? IsFailed(IInterstitialAd ad)
        {
            bool result = true;
            bool found = fails.TryGetValue(ad, out result);

            return found ? (bool?)result : null;
        }
    }
}
