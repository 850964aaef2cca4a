using UnityEngine;

namespace Evrerel {

public class SafeZones {
    public static Insets GetNativeSafeZoneInsets() {
#if !UNITY_EDITOR && (UNITY_IOS || UNITY_ANDROID)
        var insets = new Insets();
        insets.left = NativeUtils.SafeZoneInsetLeft();
        insets.right = NativeUtils.SafeZoneInsetRight();
        insets.top = NativeUtils.SafeZoneInsetTop();
        insets.bottom = NativeUtils.SafeZoneInsetBottom();
        return insets;
#else
        return new Insets {
            left = 0.0f,
            right = 0.0f,
            top = 0.0f,
            bottom = 0.0f,
        };
#endif
    }

    // Design insets.
    private static readonly Insets _portraitDesignInsets = new Insets {
        left = 0.0f,
        right = 0.0f,
        top = 36.0f,
        bottom = 28.0f,
    };

    private static readonly Insets _landscapeDesignInsets = new Insets {
        left = 36.0f,
        right = 36.0f,
        top = 0.0f,
        bottom = 21.0f,
    };

    private static readonly Insets _portraitIPhoneXInsets = new Insets {
        left = 0.0f,
        right = 0.0f,
        top = 44.0f,
        bottom = 34.0f,
    };

    private static readonly Insets _landscapeIPhoneXInsets = new Insets {
        left = 44.0f,
        right = 44.0f,
        top = 0,
        bottom = 21.0f,
    };

    private static bool IsPortrait {
        get { return Screen.width < Screen.height; }
    }

    private static Insets DesignInsets {
        get { return IsPortrait ? _portraitDesignInsets : _landscapeDesignInsets; }
    }

    private static Insets IPhoneXInsets {
        get { return IsPortrait ? _portraitIPhoneXInsets : _landscapeIPhoneXInsets; }
    }

    public static Insets GetInterfaceSafeZoneInsets() {
        var screenSize = new Vector2(Screen.width, Screen.height);
        if (_prevScreenSize != null && screenSize == _prevScreenSize.Value) {
            return _prevInterfaceInsets;
        }
        var designSafeInsets = DesignInsets;
        var iphoneXInsets = IPhoneXInsets;
        var nativeSafeInsets  = GetNativeSafeZoneInsets();
        Insets interfaceSafeInsets = new Insets {
            left = iphoneXInsets.left == 0 ? 0 : (designSafeInsets.left / iphoneXInsets.left) * nativeSafeInsets.left,
            right = iphoneXInsets.right == 0 ? 0 : (designSafeInsets.right / iphoneXInsets.right) * nativeSafeInsets.right,
            top = iphoneXInsets.top == 0 ? 0 : (designSafeInsets.top / iphoneXInsets.top) * nativeSafeInsets.top,
            bottom = iphoneXInsets.bottom == 0 ? 0 : (designSafeInsets.bottom / iphoneXInsets.bottom) * nativeSafeInsets.bottom,
        };
        _prevScreenSize = screenSize;
        _prevInterfaceInsets = interfaceSafeInsets;
        return interfaceSafeInsets;
    }

    private static Vector2? _prevScreenSize = null;
    private static Insets _prevInterfaceInsets;
}

}
