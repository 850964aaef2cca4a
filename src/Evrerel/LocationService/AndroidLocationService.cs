/*
 * Android location provider built on a Java plugin object, fetched through JNI with the current
 * Unity activity. Fine-location permission decides both IsLocationServiceAllowed and
 * IsLocationServiceEnabledByUser. A user request without that permission records that it was
 * requested and asks Android for it. If the callback grants it, the plugin starts; if not, an
 * error is reported. Update polls the plugin for a fix and keeps CurrentLocation, stopping the
 * plugin once a new fix lands close to the stored one.
 */
using UnityEngine;

namespace Evrerel.LocationService
{
    public sealed class AndroidLocationService : BaseLocationService
    {
        private AndroidJavaObject locationInstance;

        public AndroidLocationService()
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            // The using block releases only the class handle; the instance it returns is kept for
            // every later call.
            using (AndroidJavaClass pluginClassAPI100 = new AndroidJavaClass("com.renranix.location.LocationPlugin"))
            {
                locationInstance = pluginClassAPI100.CallStatic<AndroidJavaObject>("getInstance", currentActivity);
            }
        }

        public override bool IsLocationServiceAllowed
        {
            get { return AndroidPermissions.HasPermissions(AndroidPermissions.LOCATION_FINE); }
        }

        public override bool IsLocationServiceEnabledByUser
        {
            get { return AndroidPermissions.HasPermissions(AndroidPermissions.LOCATION_FINE); }
        }


        /// <summary>
        /// Only a user request without permission asks for it; it reports true even though the
        /// answer comes later by callback.
        /// </summary>
        public override bool RequestLocation(bool userRequest)
        {
            if (userRequest && !IsLocationServiceAllowed)
            {
                // The base RequestPermission sets this flag again. The setter writes to
                // preferences only on a change, so the duplicate costs nothing.
                PermissionWasRequested = true;
                RequestPermission();
                return true;
            }

            // Gives false, and requests nothing, when permission is already granted or the request
            // is not from the user.
            return false;
        }

        public override void RequestPermission()
        {
            base.RequestPermission();

            if (!AndroidPermissions.HasPermissions(AndroidPermissions.LOCATION_FINE))
            {
                // The handler stays subscribed only while a request is pending and removes itself
                // on its first callback.
                AndroidPermissions.OnPermissionResult += OnPermissionResult;
                AndroidPermissions.RequestPermissions(AndroidPermissions.LOCATION_FINE, AndroidPermissions.RequestCode.LOCATION_FINE);
            }
        }

        void OnPermissionResult(AndroidPermissions.RequestCode permissionCode, AndroidPermissions.Result resultCode)
        {
            AndroidPermissions.OnPermissionResult -= OnPermissionResult;

            // Results for other request codes are ignored, even though the handler has already
            // unsubscribed.
            if ((int) permissionCode == (int) AndroidPermissions.RequestCode.LOCATION_FINE)
            {
                if (resultCode == AndroidPermissions.Result.ACCESS_GRANTED)
                {
                    Start();
                }

                else
                {
                    Error("User not allowed location service");
                }
            }
        }

        public override void Start()
        {
            locationInstance.Call("Start", 1000.0f);
            // The plugin is called before the base Start, so OnStarted is raised only after the
            // plugin call has returned.
            base.Start();
        }

        public override void Stop()
        {
            locationInstance.Call("Stop");
            base.Stop();
        }

        /// <summary>
        /// False means this pass yields no location (service missing or no fix yet), so the
        /// caller's timeout runs; true means a fix was read.
        /// </summary>
        public override bool Update()
        {
            if (locationInstance == null || !locationInstance.Call<bool>("HasLocation"))
            {
                return false;
            }

            var loc = new Location(locationInstance.Call<double>("GetLatitude"), locationInstance.Call<double>("GetLongitude"),
                locationInstance.Call<double>("GetAltitude"), Location.Type.GPS);

            // With a stored location, a fix under 1000 away counts as settled: the plugin stops
            // and CurrentLocation is kept. A fix over 1000 away replaces it and the plugin keeps
            // running. Exactly 1000 changes nothing. With no stored location, the first fix is
            // stored.
            if (CurrentLocation != null && loc != null && Location.Distance(CurrentLocation, loc) < 1000)
            {
                Stop();
            }

            else if (CurrentLocation != null && loc != null && Location.Distance(CurrentLocation, loc) > 1000)
            {
                CurrentLocation = loc;
            }

            else if (CurrentLocation == null && loc != null)
            {
                CurrentLocation = loc;
            }

            // Gives true whenever a fix was read, including the pass that stopped the plugin.
            return true;
        }
    }
}
