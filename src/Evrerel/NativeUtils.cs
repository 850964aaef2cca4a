using UnityEngine;

namespace Evrerel {

/// <summary>
/// The device's own insets of the screen (a notch, rounded corners), in points, from the app's
/// native plugin.
/// </summary>
public static class NativeUtils {
    static float Inset(string side) {
        using (var plugin = new AndroidJavaClass("com.vitotechnology.plugin.NativeUtils")) {
            return plugin.CallStatic<float>("SafeZoneInset" + side);
        }
    }

    public static float SafeZoneInsetLeft() {
        return Inset("Left");
    }

    public static float SafeZoneInsetRight() {
        return Inset("Right");
    }

    public static float SafeZoneInsetTop() {
        return Inset("Top");
    }

    public static float SafeZoneInsetBottom() {
        return Inset("Bottom");
    }
}

}
