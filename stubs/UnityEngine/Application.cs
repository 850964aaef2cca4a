// Stand-in for the Unity engine (UnityEngine): Application, the running player's paths, platform and identity.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Application. Most player values are read from EngineSettings with fixed
    /// defaults instead of from the real device and install, while OpenURL and Quit only leave
    /// marks in EngineLoop. RuntimePlatform lists fewer platforms than Unity's enum, for example no
    /// WindowsPlayer.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        WP8Player = 21
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hungarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        static int s_TargetFrameRate = -1;
        static ThreadPriority s_BackgroundLoadingPriority = ThreadPriority.BelowNormal;

        /// <summary>
        /// Unity sets these paths from the install and platform, but here each one comes from an
        /// EngineSettings key, with the default shown used when the key is unset.
        /// </summary>
        public static string dataPath { get { return EngineSettings.GetPath("dataPath", "assets", false); } }

        public static string persistentDataPath { get { return EngineSettings.GetPath("persistentDataPath", "run/persistent", true); } }

        public static string temporaryCachePath { get { return EngineSettings.GetPath("temporaryCachePath", "run/cache", true); } }

        public static string streamingAssetsPath { get { return EngineSettings.GetPath("streamingAssetsPath", "assets/StreamingAssets", false); } }

        // The settings key platform names a RuntimePlatform value; Android when unset or unknown.
        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform p;
                string s = EngineSettings.Get("platform", "Android");
                return Enum.TryParse(s, true, out p) ? p : RuntimePlatform.Android;
            }
        }

        public static string productName { get { return EngineSettings.Get("productName", "Player"); } }

        public static string identifier { get { return EngineSettings.Get("identifier", "com.example.player"); } }

        // The settings key systemLanguage names a SystemLanguage value; English when unset or unknown.
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage l;
                string s = EngineSettings.Get("systemLanguage", "English");
                return Enum.TryParse(s, true, out l) ? l : SystemLanguage.English;
            }
        }

        /// <summary>
        /// Unity reports the device's actual network state, but this stub returns the setting, or
        /// LAN reachability when the setting is unset or cannot be parsed.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                NetworkReachability r;
                string s = EngineSettings.Get("internetReachability", "ReachableViaLocalAreaNetwork");
                return Enum.TryParse(s, true, out r) ? r : NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        public static ThreadPriority backgroundLoadingPriority
        {
            get { return s_BackgroundLoadingPriority; }
            set { s_BackgroundLoadingPriority = value; }
        }

        // Nothing is opened: the URL is recorded in EngineLoop.OpenedUrls.
        public static void OpenURL(string url)
        {
            EngineLoop.OpenedUrls.Add(url);
        }

        // The same as SceneManager.LoadScene: the scene is built at the start of the next frame.
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name)
        {
            SceneManagement.SceneManager.LoadScene(name);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index)
        {
            SceneManagement.SceneManager.LoadScene(index);
        }

        // Asks the host to stop: sets EngineLoop.QuitRequested.
        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        internal static void ResetState()
        {
            s_TargetFrameRate = -1;
            s_BackgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
}
