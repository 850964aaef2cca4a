// Stand-in for the Unity engine (UnityEngine): frame time, advanced by EngineLoop.Tick.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Stopwatch = Stopwatch.StartNew();
        static float s_Time;
        static float s_DeltaTime;
        static float s_LevelLoadTime;
        static int s_FrameCount;
        internal static float s_UnscaledTime;
        static float s_TimeScale = 1f;

        // Scaled time at the start of this frame, in seconds.
        public static float time { get { return s_Time; } }

        // Scaled length of this frame.
        public static float deltaTime { get { return s_DeltaTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        // Frames begun so far: 1 during the first Tick.
        public static int frameCount { get { return s_FrameCount; } }

        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }

        // Wall-clock seconds since the engine started, from a stopwatch.
        public static float realtimeSinceStartup { get { return (float)s_Stopwatch.Elapsed.TotalSeconds; } }

        internal static void BeginFrame(float unscaledDelta)
        {
            s_FrameCount++;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += unscaledDelta;
        }

        internal static void MarkLevelLoaded()
        {
            s_LevelLoadTime = s_Time;
        }

        internal static void ResetState()
        {
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_UnscaledTime = 0f;
            s_TimeScale = 1f;
        }
    }
}
