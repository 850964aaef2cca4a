// Stand-in for the app's Android location plugin (com.renranix.location.LocationPlugin): the fix InputSimulator.SetLocation gives, else the player settings.
using UnityEngine;

namespace SdkStandIns.Android
{
    // The fix is InputSimulator's location, else the settings keys latitude and longitude (degrees)
    // and altitude (metres, 0 when unset); there is none when neither gives one, when the plugin is
    // not started, or when location permission is not granted.
    [JavaClass("com.renranix.location.LocationPlugin")]
    public class LocationPluginStandIn
    {
        static LocationPluginStandIn s_Instance;

        public bool Started;
        public float UpdateInterval;

        public static LocationPluginStandIn getInstance(ActivityStandIn activity)
        {
            if (s_Instance == null)
            {
                s_Instance = new LocationPluginStandIn();
            }
            return s_Instance;
        }

        public void Start(float interval)
        {
            Started = true;
            UpdateInterval = interval;
        }

        public void Stop()
        {
            Started = false;
        }

        public bool HasLocation()
        {
            return Started && Fix() != null
                && (PermissionPluginStandIn.IsGranted("android.permission.ACCESS_FINE_LOCATION") || PermissionPluginStandIn.IsGranted("android.permission.ACCESS_COARSE_LOCATION"));
        }

        public double GetLatitude()
        {
            double[] fix = Fix();
            return fix != null ? fix[0] : 0.0;
        }

        public double GetLongitude()
        {
            double[] fix = Fix();
            return fix != null ? fix[1] : 0.0;
        }

        public double GetAltitude()
        {
            double[] fix = Fix();
            return fix != null ? fix[2] : 0.0;
        }

        static double[] Fix()
        {
            if (InputSimulator.SimulatedLocation != null)
            {
                return InputSimulator.SimulatedLocation;
            }
            double? lat = StandInSettings.GetDouble("latitude");
            double? lon = StandInSettings.GetDouble("longitude");
            if (!lat.HasValue || !lon.HasValue)
            {
                return null;
            }
            return new[] { lat.Value, lon.Value, StandInSettings.GetDouble("altitude") ?? 0.0 };
        }

        static void ResetStandIn()
        {
            s_Instance = null;
        }
    }
}
