// Stand-in helper for the device's Java side and the SDK stand-ins: one call that returns them all to their first state.
using SdkStandIns.Android;

namespace SdkStandIns
{
    public static class StandIns
    {
        // For tests: every Java class stand-in (JavaClassRegistry.ResetAll, which also drops queued
        // replies) and every SDK stand-in back to the start. EngineSettings and the engine are not touched.
        public static void ResetAll()
        {
            JavaClassRegistry.ResetAll();
            GoogleMobileAds.Api.InterstitialAd.ResetStandIn();
            Facebook.Unity.FB.ResetStandIn();
            Fabric.Crashlytics.Crashlytics.ResetStandIn();
            global::OneSignal.ResetStandIn();
            UTNotifications.Manager.ResetStandIn();
            Firebase.DynamicLinks.DynamicLinks.ResetStandIn();
        }
    }
}
