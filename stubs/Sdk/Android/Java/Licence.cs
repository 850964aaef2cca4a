// Stand-in for Google Play's licensing service (com.android.vending.licensing.ILicensingService): it always answers NOT_LICENSED, unsigned.
using UnityEngine;

namespace SdkStandIns.Android
{
    [JavaClass("com.android.vending.licensing.ILicensingService")]
    public class LicensingServiceStandIn
    {
        // The service's answer for a copy the user has no licence for.
        public const int NotLicensed = 0x1;

        public LicensingServiceStandIn()
        {
        }

        // The answer comes later: verifyLicense(NOT_LICENSED, null, null) on the listener at the next frame.
        public void checkLicense(long nonce, string packageName, AndroidJavaProxy listener)
        {
            if (listener != null)
            {
                MainThreadQueue.Post(() => listener.InvokeMethod("verifyLicense", new object[] { NotLicensed, null, null }));
            }
        }
    }

    [JavaClass("com.android.vending.licensing.ILicenseResultListener")]
    public interface ILicenseResultListenerStandIn
    {
    }
}
