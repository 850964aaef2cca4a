// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.InterstitialAd): loading succeeds or fails per the settings key adsFill; nothing is ever shown.
using System;
using System.Collections.Generic;
using SdkStandIns.Android;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    // LoadAd answers at the next frame: OnAdLoaded when the settings key adsFill is true, else
    // OnAdFailedToLoad with "No fill" (the default). Show on a loaded ad raises OnAdOpening then
    // OnAdClosed at the next frame, and the ad is used up.
    public class InterstitialAd
    {
        // For tests.
        public static int LoadRequests;
        public static int ShowCount;
        public static readonly List<string> AdUnitsRequested = new List<string>();

        readonly string m_AdUnitId;
        bool m_Loaded;
        bool m_Destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
            m_AdUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            if (m_Destroyed)
            {
                return;
            }
            LoadRequests++;
            AdUnitsRequested.Add(m_AdUnitId);
            bool fill = EngineSettings.GetBool("adsFill", false);
            MainThreadQueue.Post(() =>
            {
                if (m_Destroyed)
                {
                    return;
                }
                if (fill)
                {
                    m_Loaded = true;
                    if (OnAdLoaded != null)
                    {
                        OnAdLoaded(this, EventArgs.Empty);
                    }
                }
                else
                {
                    m_Loaded = false;
                    if (OnAdFailedToLoad != null)
                    {
                        OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                    }
                }
            });
        }

        public bool IsLoaded()
        {
            return m_Loaded && !m_Destroyed;
        }

        public void Show()
        {
            if (!IsLoaded())
            {
                Debug.Log("InterstitialAd: ad is not ready to be shown.");
                return;
            }
            m_Loaded = false;
            ShowCount++;
            MainThreadQueue.Post(() =>
            {
                if (OnAdOpening != null)
                {
                    OnAdOpening(this, EventArgs.Empty);
                }
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
            });
        }

        public void Destroy()
        {
            m_Destroyed = true;
            m_Loaded = false;
        }

        internal static void ResetStandIn()
        {
            LoadRequests = 0;
            ShowCount = 0;
            AdUnitsRequested.Clear();
        }
    }
}
