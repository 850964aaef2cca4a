/*
 * Keeps at most one InterstitialsController for this Unity object. CreateAds destroys any previous
 * controller before building a new one from the support check and the optional panel callback.
 * Every show request is forwarded by an id string and is ignored until CreateAds has run. Pausing
 * the app saves the controller's session length, and destroying the object destroys the
 * controller.
 */
using System;
using Evrerel;
using UnityEngine;

namespace Evrerel.Service {

    public class AdsScript : MonoBehaviour {

        InterstitialsController ads;

        public void CreateAds(Func<bool> IsSupported, Action<InterstitialsController, string, string> openAdsPanel = null) {
            DestroyAds();
            ads = new InterstitialsController(new InterstitialsController.Settings(IsSupported, openAdsPanel));
        }

        void OnDestroy() {
            DestroyAds();
        }

        void OnApplicationPause(bool pause) {
            if (pause && ads != null) {
                ads.SaveSessionLength();
            }
        }

        void DestroyAds() {
            if (ads != null) {
                ads.Destroy();
            }
        }

        public void TryToShowInterstitial(string id) {
            if (ads != null) {
                ads.TryToShowInterstitial(id);
            }
        }

        /// <summary>
        /// The three parameterless methods below differ only in the fixed id string they pass on.
        /// </summary>
        public void TryToShowInterstitial() {
            TryToShowInterstitial("Interstitial");
        }

        public void TurnVideo() {
            TryToShowInterstitial("Video");
        }

        public void TurnImage() {
            TryToShowInterstitial("Image");
        }
    }
}
