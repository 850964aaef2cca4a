// Stand-in for the app's Android sensor plugin (com.vitotechnology.plugin.SensorPlugin): a device lying still, flat, screen up, its top pointing to magnetic north.
using UnityEngine;

namespace SdkStandIns.Android
{
    // The readings are public static fields tests may change. The settings key gyroAvailable
    // (default true, as SystemInfo.supportsGyroscope) says whether the device has a gyroscope.
    [JavaClass("com.vitotechnology.plugin.SensorPlugin")]
    public class SensorPluginStandIn
    {
        static SensorPluginStandIn s_Instance;

        // Device axes (x right, y up the screen, z out of the screen), m/s^2, microtesla, rad/s.
        public static float[] AccelerationReading = { 0f, 0f, 9.81f };
        public static float[] GravityReading = { 0f, 0f, 9.81f };
        public static float[] MagneticReading = { 0f, 22f, -42f };
        public static float[] RotationRateReading = { 0f, 0f, 0f };
        public static float HeadingReading;
        public static float MagneticDeclinationReading;
        // x, y, z, w
        public static double[] GyroRotationReading = { 0.0, 0.0, 0.0, 1.0 };
        public static int MagneticAccuracyReading = 3;

        public bool Running;
        public bool LocationManagerRunning;
        public int FilterResets;
        readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static SensorPluginStandIn getInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new SensorPluginStandIn();
            }
            return s_Instance;
        }

        public bool GyroAvailable()
        {
            return EngineSettings.GetBool("gyroAvailable", true);
        }

        public float[] Acceleration()
        {
            return (float[])AccelerationReading.Clone();
        }

        public float[] Magnetic()
        {
            return (float[])MagneticReading.Clone();
        }

        public float[] Gravity()
        {
            return (float[])GravityReading.Clone();
        }

        public float Heading()
        {
            return HeadingReading;
        }

        public float MagneticDeclination()
        {
            return MagneticDeclinationReading;
        }

        public float[] RotationRate()
        {
            return (float[])RotationRateReading.Clone();
        }

        public double[] GyroRotation()
        {
            return (double[])GyroRotationReading.Clone();
        }

        public void Resume()
        {
            Running = true;
        }

        public void Stop()
        {
            Running = false;
        }

        public void StartLocationManager()
        {
            LocationManagerRunning = true;
        }

        public void StopLocationManager()
        {
            LocationManagerRunning = false;
        }

        public void ResetFilter()
        {
            FilterResets++;
        }

        public SensorStateStandIn SensorState()
        {
            return new SensorStateStandIn { motionTime = m_Clock.Elapsed.TotalSeconds, magneticAccuracy = MagneticAccuracyReading };
        }

        static void ResetStandIn()
        {
            s_Instance = null;
            AccelerationReading = new[] { 0f, 0f, 9.81f };
            GravityReading = new[] { 0f, 0f, 9.81f };
            MagneticReading = new[] { 0f, 22f, -42f };
            RotationRateReading = new[] { 0f, 0f, 0f };
            HeadingReading = 0f;
            MagneticDeclinationReading = 0f;
            GyroRotationReading = new[] { 0.0, 0.0, 0.0, 1.0 };
            MagneticAccuracyReading = 3;
        }
    }

    [JavaClass("com.vitotechnology.plugin.SensorState")]
    public class SensorStateStandIn
    {
        // Seconds since the plugin started.
        public double motionTime;
        public int magneticAccuracy;
    }
}
