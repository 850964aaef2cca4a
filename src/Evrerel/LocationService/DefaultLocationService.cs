/*
 * Location provider built on Unity's Input.location. It never reports itself as allowed. The first
 * user request only sets allowLocation, which makes IsLocationServiceEnabledByUser true, and
 * RequestLocation always returns false. Update maps the service status: while initializing it
 * returns false. A running service or a failure sets CurrentLocation, to null on failure, then
 * stops the service and returns true.
 */
using UnityEngine;

namespace Evrerel.LocationService

{
    public class DefaultLocationService : BaseLocationService
    {
        bool allowLocation;

        public override bool IsLocationServiceAllowed
        {
            get { return false; }
        }

        public override bool IsLocationServiceEnabledByUser
        {
            get { return allowLocation; }
        }

        public override void RequestPermission()
        {
            base.RequestPermission();
            allowLocation = true;
        }

        public override void Start()
        {
            // Unity's two arguments are desired accuracy and update distance, both 1000 meters
            // here.
            Input.location.Start(1000.0f, 1000.0f);
            //auto-update every 1000 meters change in position

            base.Start();
        }

        public override void Stop()
        {
            Input.location.Stop();

            base.Stop();
        }

        public override bool RequestLocation(bool userRequest)
        {
            // Only the first user request ever asks, because the flag is kept in PlayerPrefsEx
            // across runs.
            if (!PermissionWasRequested && userRequest)
            {
                PermissionWasRequested = true;
                RequestPermission();
            }

            return false;
        }

        public override bool Update()
        {
            switch (Input.location.status)
            {
                case LocationServiceStatus.Initializing:
                    return false;
                case LocationServiceStatus.Stopped:
                case LocationServiceStatus.Failed:
                    // Setting null raises OnError only if a location was stored before.
                    CurrentLocation = null;
                    Stop();
                    return true;
                case LocationServiceStatus.Running:
                    CurrentLocation = new Location(Input.location.lastData.latitude, Input.location.lastData.longitude,
                        Input.location.lastData.altitude, Location.Type.GPS);
                    // One reading is enough: the service is stopped as soon as a fix is taken.
                    Stop();

                    return true;
            }

            // Any other status also gives false.
            return false;
        }
    }
}
