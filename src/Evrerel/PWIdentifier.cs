/*
 * Supplies two Pushwoosh settings, PushwooshID and PushwooshGCM, read through reflection from
 * same-named public static fields of a global type PWIDs. Each property caches its value on first
 * read. It falls back to its own placeholder string when the type, the field or a non-empty string
 * value is missing.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace Evrerel
{
    public static class PWIdentifier
    {
        private static String pushwooshID = null;
        private static String pushwooshGCM;

        
        public static String PushwooshID
        {
            get
            {
                if (!String.IsNullOrEmpty(pushwooshID))
                {
                    return pushwooshID;
                }

                // Because the name carries no namespace or assembly, Type.GetType only finds PWIDs
                // in the calling assembly or mscorlib; otherwise it returns null and the
                // placeholder is used.
                Type type = Type.GetType("PWIDs");
                if (type != null)
                {
                    FieldInfo field = type.GetField("pushwooshID");
                    if (field != null)
                    {
                        pushwooshID = field.GetValue(null) as String;
                    }
                }
                if (String.IsNullOrEmpty(pushwooshID))
                {
                    pushwooshID = "defaultPushwooshID";
                }
                return pushwooshID;
            }
        }

        public static String PushwooshGCM
        {
            get
            {
                if (!String.IsNullOrEmpty(pushwooshGCM))
                {
                    return pushwooshGCM;
                }

                Type type = Type.GetType("PWIDs");
                if (type != null)
                {
                    FieldInfo field = type.GetField("pushwooshGCM");
                    if (field != null)
                    {
                        pushwooshGCM = field.GetValue(null) as String;
                    }
                }
                if (String.IsNullOrEmpty(pushwooshGCM))
                {
                    pushwooshGCM = "defaultPushwooshGCM";
                }
                return pushwooshGCM;
            }
        }
    }
}
