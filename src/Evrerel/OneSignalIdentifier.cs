/*
 * Resolves the OneSignal app id by reading a public static string field oneSignalAppId from a
 * global type OneSignalId through reflection, and caches the result.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace Evrerel
{
    public static class OneSignalIdentifier
    {
        private static String appID = null;

        
        public static String AppID
        {
            get
            {
                if (!String.IsNullOrEmpty(appID))
                {
                    return appID;
                }

                Type type = Type.GetType("OneSignalId");
                if (type != null)
                {
                    FieldInfo field = type.GetField("oneSignalAppId");
                    if (field != null)
                    {
                        appID = field.GetValue(null) as String;
                    }
                }
                // A missing type or field, or a null, empty or non-string value, yields the
                // placeholder, which is cached as well.
                if (String.IsNullOrEmpty(appID))
                {
                    appID = "defaultOneSignalAppId";
                }
                return appID;
            }
        }
    }
}
