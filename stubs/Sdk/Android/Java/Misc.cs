// Stand-in for the app's small Android plugins (AmPlugin, RotationLockUtil, FilePlugin, the log writer's Constants, SpeechRecognitionPlugin).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SdkStandIns.Android
{
    // The clock format: the settings key is24HourFormat (default true).
    [JavaClass("com.vitotechnology.plugin.AmPlugin")]
    public class AmPluginStandIn
    {
        public AmPluginStandIn()
        {
        }

        public bool Is24HourFormat()
        {
            return EngineSettings.GetBool("is24HourFormat", true);
        }
    }

    // The system's auto-rotate switch: the settings key autorotate (default true), read as 1 or 0.
    [JavaClass("com.unityutils.RotationLockUtil")]
    public static class RotationLockUtilStandIn
    {
        public static int GetAutorotateSetting(ActivityStandIn activity)
        {
            return EngineSettings.GetBool("autorotate", true) ? 1 : 0;
        }
    }

    // Files inside the package: "jar:file:...apk!/assets/x" is looked up as x under
    // Application.streamingAssetsPath; other paths as they are.
    [JavaClass("com.vitotechnology.common.FilePlugin")]
    public class FilePluginStandIn
    {
        static FilePluginStandIn s_Instance;

        public static FilePluginStandIn getInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new FilePluginStandIn();
            }
            return s_Instance;
        }

        public bool Exists(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            const string assets = "!/assets/";
            int i = path.IndexOf(assets, StringComparison.Ordinal);
            if (i >= 0)
            {
                string inner = path.Substring(i + assets.Length).Replace('/', Path.DirectorySeparatorChar);
                return File.Exists(Path.Combine(Application.streamingAssetsPath, inner));
            }
            if (path.StartsWith("file://", StringComparison.Ordinal))
            {
                path = path.Substring("file://".Length);
            }
            return File.Exists(path);
        }

        static void ResetStandIn()
        {
            s_Instance = null;
        }
    }

    // The log writer service's intent names; a broadcast with them only lands in the activity's Broadcasts.
    [JavaClass("com.renranix.logwriter.Constants")]
    public static class LogWriterConstantsStandIn
    {
        public static string ACTION_COMMAND { get { return "com.renranix.logwriter.action.COMMAND"; } }

        public static string EXTRA_ENABLED { get { return "com.renranix.logwriter.extra.ENABLED"; } }

        public static string EXTRA_PATH { get { return "com.renranix.logwriter.extra.PATH"; } }
    }

    // Speech recognition: available per the settings key speechRecognitionAvailable (default
    // false). Start and Stop are recorded; results would come through the native library, which
    // is not here.
    [JavaClass("com.renranix.speechrecognition.SpeechRecognitionPlugin")]
    public class SpeechRecognitionPluginStandIn
    {
        static SpeechRecognitionPluginStandIn s_Instance;

        public bool Listening;
        public string Locale;
        public readonly List<string> Calls = new List<string>();

        public static bool Available(ActivityStandIn activity)
        {
            return EngineSettings.GetBool("speechRecognitionAvailable", false);
        }

        public static SpeechRecognitionPluginStandIn getInstance(ActivityStandIn activity)
        {
            if (s_Instance == null)
            {
                s_Instance = new SpeechRecognitionPluginStandIn();
            }
            return s_Instance;
        }

        public void Start(string localeId)
        {
            Listening = true;
            Locale = localeId;
            Calls.Add("Start " + localeId);
        }

        public void Stop()
        {
            Listening = false;
            Calls.Add("Stop");
        }

        static void ResetStandIn()
        {
            s_Instance = null;
        }
    }
}
