// Stand-in for Fabric's Crashlytics Unity SDK (Fabric.Crashlytics.Crashlytics): key values are kept, nothing is sent.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        // For tests: the last value of each key.
        public static readonly Dictionary<string, string> KeyValues = new Dictionary<string, string>();

        public static void SetKeyValue(string key, string value)
        {
            lock (KeyValues)
            {
                KeyValues[key ?? string.Empty] = value;
            }
        }

        internal static void ResetStandIn()
        {
            lock (KeyValues)
            {
                KeyValues.Clear();
            }
        }
    }
}
