// Stand-in for the app's native utilities plugin (NativeUtils): the screen's safe-zone insets.
using System.Globalization;
using UnityEngine;

namespace SdkStandIns.Android
{
    // The insets in points: the settings key safeZoneInsets ("left,top,right,bottom"; default none).
    [JavaClass("com.vitotechnology.plugin.NativeUtils")]
    public static class NativeUtilsStandIn
    {
        static float Inset(int index)
        {
            string[] parts = EngineSettings.Get("safeZoneInsets", "0,0,0,0").Split(',');
            float value;
            return index < parts.Length && float.TryParse(parts[index].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
        }

        public static float SafeZoneInsetLeft()
        {
            return Inset(0);
        }

        public static float SafeZoneInsetTop()
        {
            return Inset(1);
        }

        public static float SafeZoneInsetRight()
        {
            return Inset(2);
        }

        public static float SafeZoneInsetBottom()
        {
            return Inset(3);
        }
    }
}
