// Stand-in for the Unity engine: the small parts of UnityEngine.Rendering, UnityEngine.Assertions and UnityEngine.Events that scripts name, and the namespaces UnityEngine.UI and UnityEngine.Extensions that they only import.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine.Assertions
{
    // A failed assertion is logged as an error, as the engine does by default.
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            IsTrue(condition, null);
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError("Assertion failed. Value was False" + (message != null ? ": " + message : string.Empty));
            }
        }

        public static void IsNotNull(object value, string message = null)
        {
            if (value == null || (value is Object && !Object.IsAlive((Object)value)))
            {
                Debug.LogError("Assertion failed. Value was Null" + (message != null ? ": " + message : string.Empty));
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    // Only imported by scripts; a type must exist for the namespace to.
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Extensions
{
    // Only imported by scripts; a type must exist for the namespace to.
    internal static class NamespaceMarker
    {
    }
}
