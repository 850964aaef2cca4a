// Stand-in for the Unity engine (UnityEngine): Screen, the display size and orientation, and SystemInfo, the device description.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;
        static int s_SleepTimeout = SleepTimeout.SystemSetting;
        static bool s_ToPortrait = true;
        static bool s_ToPortraitUpsideDown = true;
        static bool s_ToLandscapeLeft = true;
        static bool s_ToLandscapeRight = true;

        /// <summary>
        /// Width and height are read from the settings on every call and default to 1080 by 1920,
        /// while Unity reports the real display.
        /// </summary>
        public static int width { get { return EngineSettings.GetInt("screenWidth", 1080); } }

        public static int height { get { return EngineSettings.GetInt("screenHeight", 1920); } }

        public static float dpi { get { return EngineSettings.GetFloat("dpi", 420f); } }

        /// <summary>
        /// Setting the orientation only stores it, so width and height keep their values. Unity
        /// rotates the display, which swaps them.
        /// </summary>
        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set { s_Orientation = value; }
        }

        public static int sleepTimeout
        {
            get { return s_SleepTimeout; }
            set { s_SleepTimeout = value; }
        }

        public static bool autorotateToPortrait
        {
            get { return s_ToPortrait; }
            set { s_ToPortrait = value; }
        }

        public static bool autorotateToPortraitUpsideDown
        {
            get { return s_ToPortraitUpsideDown; }
            set { s_ToPortraitUpsideDown = value; }
        }

        public static bool autorotateToLandscapeLeft
        {
            get { return s_ToLandscapeLeft; }
            set { s_ToLandscapeLeft = value; }
        }

        public static bool autorotateToLandscapeRight
        {
            get { return s_ToLandscapeRight; }
            set { s_ToLandscapeRight = value; }
        }

        internal static void ResetState()
        {
            s_Orientation = ScreenOrientation.Portrait;
            s_SleepTimeout = SleepTimeout.SystemSetting;
            s_ToPortrait = true;
            s_ToPortraitUpsideDown = true;
            s_ToLandscapeLeft = true;
            s_ToLandscapeRight = true;
        }
    }

    // The device: deviceModel, operatingSystem and systemMemorySize come from the settings, the rest are fixed.
    public static class SystemInfo
    {
        public static string deviceModel { get { return EngineSettings.Get("deviceModel", "Generic Android Device"); } }

        public static string operatingSystem { get { return EngineSettings.Get("operatingSystem", "Android OS 13 / API-33"); } }

        public static int systemMemorySize { get { return EngineSettings.GetInt("systemMemorySize", 4096); } }

        public static string processorType { get { return "ARM64 FP ASIMD AES"; } }

        /// <summary>
        /// This is the processor count of the machine running the host, not a fixed value and not
        /// the device's count that Unity reports.
        /// </summary>
        public static int processorCount { get { return System.Environment.ProcessorCount; } }

        public static int graphicsMemorySize { get { return 1024; } }

        public static int graphicsDeviceID { get { return 0; } }

        public static int graphicsDeviceVendorID { get { return 0; } }

        public static string graphicsDeviceVersion { get { return "OpenGL ES 3.2"; } }

        public static int graphicsShaderLevel { get { return 50; } }

        public static bool supportsComputeShaders { get { return true; } }

        public static bool supportsVertexPrograms { get { return true; } }

        public static bool supportsAccelerometer { get { return true; } }

        public static bool supportsGyroscope { get { return true; } }

        public static bool supportsLocationService { get { return true; } }

        // Every format; the HDR ones unless the setting supportsHDRRenderTextures is false.
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            switch (format)
            {
                case RenderTextureFormat.DefaultHDR:
                case RenderTextureFormat.ARGBHalf:
                case RenderTextureFormat.ARGBFloat:
                    return EngineSettings.GetBool("supportsHDRRenderTextures", true);
                default:
                    return true;
            }
        }
    }
}
