/*
 * Shows a countdown panel offering an interstitial ad. Setup runs lazily on the first WillOpen,
 * and each WillOpen restarts the timer from ShowTime. Update counts down each frame, rewrites the
 * caption, and closes the panel with an analytics event when time runs out. Pressing the button
 * stops the countdown, asks the controller for a forced interstitial, and closes the panel once
 * the controller reports the ad closed. DidClose invokes the DontShowAds callback.
 */
namespace Evrerel.Interface
{
    using Metrics;
    using Service;
    using UnityEngine;

    public class AdsPanel : Panel
    {
        /// <summary>
        /// Countdown length in seconds, shared by all instances. It is replaced by the remote
        /// config value ads_panel_show_time whenever that value is positive.
        /// </summary>
        public static float ShowTime = 30f;

        private float timeRemaining;
        /// <summary>
        /// Set once the ad button is pressed. It freezes the countdown so the panel can't
        /// auto-close while the ad is opening.
        /// </summary>
        private bool isPressed;
        private bool isInit;

        [SerializeField]
        private SpriteText caption;

        [SerializeField]
        private Button showAdButton;

        public string adId;
        public string adUnit;

        public InterstitialsController interstitialsController;

        public System.Action DontShowAds;

        private void Init()
        {
            Debug.Log("AdsPanel.Start");

            if (showAdButton != null)
            {
                showAdButton.OnButtonClick += OnShowAdButtonPressed;

                var text = showAdButton.GetComponentInChildren<SpriteText>();
                if (text != null)
                {
                    // Widens the button to its label's text width plus 40 so the label fits.
                    showAdButton.DesignSize.x = text.RealTextWidth + 40;
                }
            }

            // Subscribes for later fetches and also applies the current values at once, so
            // ShowTime is set before WillOpen copies it into the timer.
            Singleton<RemoteConfig>.Instance.OnFetchComplete += UpdateRemoteConfigParameters;
            UpdateRemoteConfigParameters();

            isInit = true;
        }

        private void Update()
        {
            base.Update();

            if (timeRemaining > 0f && !isPressed)
            {
                timeRemaining -= Time.deltaTime;

                if (caption != null)
                {
                    // Convert.ToInt32 rounds to the nearest whole number, so 29.6 seconds left
                    // shows as 30.
                    caption.Text = Localization.Localize("SHOW_AD_TIMEOUT").Replace("%S", System.Convert.ToInt32(timeRemaining).ToString());
                }

                if (timeRemaining <= 0f)
                {
                    timeRemaining = 0f;

                    Close();
                    Analytics.LogEvent("AdsPanel", "Close", "Auto", false);
                }
            }

            showAdButton.BorderMax.y = caption.DesignSize.y + showAdButton.DesignSize.y;
        }

        public override void WillOpen()
        {
            Debug.Log("AdsPanel.WillOpen");

            base.WillOpen();

            if (!isInit)
            {
                Init();
            }

            timeRemaining = ShowTime;
            isPressed = false;

            if (showAdButton != null)
            {
                showAdButton.SetActive(true);
            }
        }

        private void OnShowAdButtonPressed(Button button)
        {
            if (interstitialsController != null)
            {
                isPressed = true;

                // The handler is removed again in AdClosed, so each press adds one subscription
                // that lasts until the ad closes.
                interstitialsController.OnAdClosed += AdClosed;

                Debug.Log("AdsPanel: ad unit " + adUnit + " passed");

                interstitialsController.ShowInterstitialForced(adId, adUnit, true);

                if (showAdButton != null)
                {
                    showAdButton.SetActive(false);
                }

                if (caption != null)
                {
                    caption.Text = Localization.Localize("AD_OPENING");
                }

                Analytics.LogEvent("AdsPanel", "ShowAd", System.Convert.ToInt32(timeRemaining).ToString(), false);
            }
        }

        private void AdClosed()
        {
            if (interstitialsController != null)
            {
                interstitialsController.OnAdClosed -= AdClosed;
            }

            Close();
        }

        public override void DidClose()
        {
            if (DontShowAds != null)
            {
                DontShowAds();
            }

            base.DidClose();
        }

        public override void OnDestroy()
        {
            DontShowAds = null;

            if (Singleton<RemoteConfig>.HasInstance)
                Singleton<RemoteConfig>.Instance.OnFetchComplete -= UpdateRemoteConfigParameters;
        }

        private void UpdateRemoteConfigParameters()
        {
            Debug.Log("AdsPanel.UpdateParameters");

            int showTimer = Singleton<RemoteConfig>.Instance.GetValue<int>("ads_panel_show_time");
            // Zero or negative values leave the previous ShowTime in place.
            if (showTimer > 0)
            {
                ShowTime = showTimer;
            }
        }

        /// <summary>
        /// Empty override: the back button does nothing while this panel is open.
        /// </summary>
        public override void OnBackButtonPressed()
        {
        }
    }
}
