/*
 * Resolves the ApplovinSDK string by reading a public static field applovinSDK of a global type
 * also named ApplovinSDK through reflection, and caches it on first read.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace Evrerel
{
    public static class ApplovinIdentifier
    {
        private static String applovinSDK = null;

        
        public static String ApplovinSDK
        {
            get
            {
                if (!String.IsNullOrEmpty(applovinSDK))
                {
                    return applovinSDK;
                }

                Type type = Type.GetType("ApplovinSDK");
                if (type != null)
                {
                    FieldInfo field = type.GetField("applovinSDK");
                    if (field != null)
                    {
                        applovinSDK = field.GetValue(null) as String;
                    }
                }
                // A missing type or field, or a null, empty or non-string value, falls back to the
                // placeholder, which is then cached like a real value.
                if (String.IsNullOrEmpty(applovinSDK))
                {
                    applovinSDK = "defaultApplovinSDK";
                }
                return applovinSDK;
            }
        }
    }
}
