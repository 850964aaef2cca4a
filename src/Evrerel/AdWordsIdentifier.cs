/*
 * Supplies three install-tracking settings by reading same-named public static string fields from
 * a type named AdWordsIDs through reflection, so the values can be defined in code this class does
 * not reference at compile time. Each property caches its result in its own static field. Once a
 * non-empty value is stored, later reads return it without reflection. When the type or field is
 * absent, or holds null, empty or a non-string, a fixed placeholder string is cached and returned
 * instead.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace Evrerel
{
    public static class AdWordsIdentifier
    {
        /// <summary>
        /// Null until the first InstallConversionID read, then caches either the reflected value or
        /// the placeholder.
        /// </summary>
        private static String installConversionID = null;
        private static String installLabel;
        private static String installValue;

        
        public static String InstallConversionID
        {
            get
            {
                if (!String.IsNullOrEmpty(installConversionID))
                {
                    return installConversionID;
                }

                // Type.GetType with a bare name only searches the calling assembly and mscorlib,
                // so AdWordsIDs has to sit in the global namespace of an assembly it can reach, or
                // the placeholder is used.
                Type type = Type.GetType("AdWordsIDs");
                if (type != null)
                {
                    FieldInfo field = type.GetField("installConversionID");
                    if (field != null)
                    {
                        installConversionID = field.GetValue(null) as String;
                    }
                }
                if (String.IsNullOrEmpty(installConversionID))
                {
                    installConversionID = "defaultInstallConversionID";
                }
                return installConversionID;
            }
        }
        public static String InstallLabel
        {
            get
            {
                if (!String.IsNullOrEmpty(installLabel))
                {
                    return installLabel;
                }
                Type type = Type.GetType("AdWordsIDs");
                if (type != null)
                {
                    FieldInfo field = type.GetField("installLabel");
                    if (field != null)
                    {
                        installLabel = field.GetValue(null) as String;
                    }
                }
                if (String.IsNullOrEmpty(installLabel))
                {
                    installLabel = "defaultInstallLabel";
                }
                return installLabel;
            }
        }

        public static String InstallValue
        {
            get
            {
                if (!String.IsNullOrEmpty(installValue))
                {
                    return installValue;
                }
                Type type = Type.GetType("AdWordsIDs");
                if (type != null)
                {
                    FieldInfo field = type.GetField("installValue");
                    if (field != null)
                    {
                        installValue = field.GetValue(null) as String;
                    }
                }
                if (String.IsNullOrEmpty(installValue))
                {
                    installValue = "defaultInstallValue";
                }
                return installValue;
            }
        }
    }
}
