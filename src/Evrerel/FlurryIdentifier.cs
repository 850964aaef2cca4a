/*
 * Resolves the Flurry key once and caches it. Through reflection it reads a public static string
 * field flurryID from a type named FlurryID. When the type, the field or its value is missing or
 * empty, it falls back to a fixed placeholder, which is then cached as well.
 */
namespace Evrerel
{
    using System;
    using System.Reflection;
    using UnityEngine;

    public static class FlurryIdentifier
    {
        private static string flurryID;

        static FlurryIdentifier()
        {
            flurryID = null;
        }

        public static string FlurryID
        {
            get
            {
                if (!string.IsNullOrEmpty(flurryID))
                {
                    return flurryID;
                }
                // Type.GetType with a bare name searches only the calling assembly and mscorlib.
                Type type = Type.GetType("FlurryID");
                if (type != null)
                {
                    FieldInfo field = type.GetField("flurryID");
                    if (field != null)
                    {
                        flurryID = field.GetValue(null) as string;
                    }
                }
                if (string.IsNullOrEmpty(flurryID))
                {
                    flurryID = "defaultFlurryID";
                }
                return flurryID;
            }
        }
    }
}
