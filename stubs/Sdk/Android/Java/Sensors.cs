// Stand-in for the app's Android sensor plugin (com.vitotechnology.plugin.SensorPlugin): a device lying still, flat, screen up, its top pointing to magnetic north, unless InputSimulator or the settings turn it.
using UnityEngine;

namespace SdkStandIns.Android
{
    // The heading and the rotation are the device's (InputSimulator's, else the settings
    // compassHeading and gyroAttitude); the other readings are public static fields tests may
    // change. The settings key gyroAvailable (default true, as SystemInfo.supportsGyroscope) says
    // whether the device has a gyroscope.
    [JavaClass("com.vitotechnology.plugin.SensorPlugin")]
    public class SensorPluginStandIn
    {
        static SensorPluginStandIn s_Instance;

        // Device axes (x right, y up the screen, z out of the screen), m/s^2, microtesla, rad/s.
        public static float[] AccelerationReading = { 0f, 0f, 9.81f };
        public static float[] GravityReading = { 0f, 0f, 9.81f };
        public static float[] MagneticReading = { 0f, 22f, -42f };
        public static float[] RotationRateReading = { 0f, 0f, 0f };
        public static float MagneticDeclinationReading;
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
            return InputSimulator.TrueHeading;
        }

        public float MagneticDeclination()
        {
            return MagneticDeclinationReading;
        }

        public float[] RotationRate()
        {
            return (float[])RotationRateReading.Clone();
        }

        // x, y, z, w: the rotation from the device's axes to east, north, up.
        public double[] GyroRotation()
        {
            Quaternion q = InputSimulator.Attitude;
            return new double[] { q.x, q.y, q.z, q.w };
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
            MagneticDeclinationReading = 0f;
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
