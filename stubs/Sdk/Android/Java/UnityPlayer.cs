// Stand-in for the Android player's Java classes (com.unity3d.player.UnityPlayer, its activity, PackageManager, Intent, File, Resources, Build.VERSION).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SdkStandIns.Android
{
    /// <summary>
    /// Static entry points mirror Java's: currentActivity gives one shared, lazily built
    /// ActivityStandIn, and UnitySendMessage records each call for tests and queues its delivery on
    /// MainThreadQueue. Activity queries answer from EngineSettings, StandInSettings and Unity's
    /// Application and Screen values.
    /// </summary>
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayerStandIn
    {
        public sealed class SentMessage
        {
            public string GameObjectName;
            public string MethodName;
            public string Message;

            public override string ToString()
            {
                return GameObjectName + "." + MethodName + "(" + Message + ")";
            }
        }

        // For tests: every UnitySendMessage, in order.
        public static readonly List<SentMessage> SentMessages = new List<SentMessage>();

        public static ActivityStandIn currentActivity
        {
            get { return ActivityStandIn.Current; }
        }

        // Java's way to reach a script: queued, then SendMessage(methodName, message) on the
        // active GameObject of that name at the next frame (MainThreadQueue).
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            lock (SentMessages)
            {
                SentMessages.Add(new SentMessage { GameObjectName = gameObjectName, MethodName = methodName, Message = message });
            }
            MainThreadQueue.Post(() => MainThreadQueue.SendToGameObject(gameObjectName, methodName, message ?? string.Empty));
        }

        static void ResetStandIn()
        {
            lock (SentMessages)
            {
                SentMessages.Clear();
            }
        }
    }

    [JavaClass("com.unity3d.player.UnityPlayerActivity")]
    public class ActivityStandIn
    {
        static ActivityStandIn s_Current;
        IntentStandIn m_Intent;

        // For tests: the intents given to sendBroadcast, in order.
        public readonly List<IntentStandIn> Broadcasts = new List<IntentStandIn>();

        public static ActivityStandIn Current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = new ActivityStandIn();
                }
                return s_Current;
            }
        }

        public ActivityStandIn getApplicationContext()
        {
            // On Android this gives the Application context, which is a different object from the
            // activity; here it is the activity itself.
            return this;
        }

        public PackageManagerStandIn getPackageManager()
        {
            return new PackageManagerStandIn();
        }

        // The launch intent; its data is the settings key launchIntentData (none when unset).
        public IntentStandIn getIntent()
        {
            if (m_Intent == null)
            {
                m_Intent = new IntentStandIn("android.intent.action.MAIN");
                m_Intent.Data = EngineSettings.Get("launchIntentData", null);
            }
            return m_Intent;
        }

        // Application.persistentDataPath, as on the device; null when the settings key
        // externalStorageMounted is false.
        public JavaIoFile getExternalFilesDir(string type)
        {
            if (!EngineSettings.GetBool("externalStorageMounted", true))
            {
                return null;
            }
            string path = Application.persistentDataPath;
            if (!string.IsNullOrEmpty(type))
            {
                path = Path.Combine(path, type);
            }
            Directory.CreateDirectory(path);
            return new JavaIoFile(path);
        }

        // Internal storage: the folder "files" beside Application.persistentDataPath.
        public JavaIoFile getFilesDir()
        {
            string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar)), "files");
            Directory.CreateDirectory(path);
            return new JavaIoFile(path);
        }

        public ResourcesStandIn getResources()
        {
            return new ResourcesStandIn();
        }

        public void sendBroadcast(IntentStandIn intent)
        {
            // This only records the intent; unlike Android, no receiver ever gets it.
            Broadcasts.Add(intent);
        }

        static void ResetStandIn()
        {
            s_Current = null;
        }
    }

    [JavaClass("android.app.ApplicationPackageManager")]
    public class PackageManagerStandIn
    {
        // This app (Application.identifier) and the packages of the settings key installedPackages.
        public JavaUtilList getInstalledPackages(int flags)
        {
            // The flags are ignored here, whereas Android uses them to choose what each
            // PackageInfo holds.
            JavaUtilList list = new JavaUtilList();
            list.Items.Add(new PackageInfoStandIn(Application.identifier));
            foreach (string name in StandInSettings.GetList("installedPackages"))
            {
                if (name != Application.identifier)
                {
                    list.Items.Add(new PackageInfoStandIn(name));
                }
            }
            return list;
        }
    }

    [JavaClass("android.content.pm.PackageInfo")]
    public class PackageInfoStandIn
    {
        public string packageName;

        public PackageInfoStandIn(string packageName)
        {
            this.packageName = packageName;
        }
    }

    [JavaClass("java.util.ArrayList")]
    public class JavaUtilList
    {
        public readonly List<object> Items = new List<object>();

        public JavaUtilList()
        {
        }

        public int size()
        {
            return Items.Count;
        }

        public object get(int index)
        {
            if (index < 0 || index >= Items.Count)
            {
                throw new AndroidJavaException("java.lang.IndexOutOfBoundsException: Index: " + index + ", Size: " + Items.Count, null);
            }
            return Items[index];
        }
    }

    [JavaClass("java.io.File")]
    public class JavaIoFile
    {
        public readonly string Path;

        public JavaIoFile(string path)
        {
            Path = path;
        }

        public string getCanonicalPath()
        {
            // Unlike Java's getCanonicalPath, this does not resolve symbolic links.
            return System.IO.Path.GetFullPath(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        public override string ToString()
        {
            return Path;
        }
    }

    [JavaClass("android.content.Intent")]
    public class IntentStandIn
    {
        public string Action;
        public string Data;
        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public IntentStandIn(string action)
        {
            Action = action;
        }

        public string getDataString()
        {
            return Data;
        }

        // Takes an android.net.Uri; only null (clear the data) is passed by the player.
        public IntentStandIn setData(object uri)
        {
            Data = uri == null ? null : uri.ToString();
            return this;
        }

        public IntentStandIn putExtra(string name, bool value)
        {
            Extras[name] = value;
            return this;
        }

        public IntentStandIn putExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }

    [JavaClass("android.content.res.Resources")]
    public class ResourcesStandIn
    {
        public DisplayMetricsStandIn getDisplayMetrics()
        {
            return new DisplayMetricsStandIn();
        }
    }

    // From the engine's screen settings: Screen.width, Screen.dpi.
    [JavaClass("android.util.DisplayMetrics")]
    public class DisplayMetricsStandIn
    {
        public int widthPixels = Screen.width;
        public float density = Screen.dpi > 0 ? Screen.dpi / 160f : 1f;
    }

    [JavaClass("android.os.Build$VERSION")]
    public static class BuildVersionStandIn
    {
        // The settings key androidSdkInt, else the API level in SystemInfo.operatingSystem ("... API-33"), else 33.
        public static int SDK_INT
        {
            get
            {
                int level = EngineSettings.GetInt("androidSdkInt", 0);
                if (level > 0)
                {
                    return level;
                }
                Match m = Regex.Match(SystemInfo.operatingSystem ?? string.Empty, @"API-(\d+)");
                return m.Success ? int.Parse(m.Groups[1].Value) : 33;
            }
        }
    }
}
