// Stand-in for the Unity engine: the small parts of UnityEngine.Rendering and UnityEngine.Events that scripts name, and the namespaces UnityEngine.Assertions, UnityEngine.UI and UnityEngine.Extensions that they only import.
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
    // Only imported by scripts.
    public static class Assert
    {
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
