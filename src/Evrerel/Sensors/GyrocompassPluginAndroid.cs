/*
 * Wraps a Java sensor singleton, fetched once in the constructor through the static getInstance
 * call, and exposes its readings through the gyrocompass interface. Every getter makes a fresh
 * Java call, so readings are not cached here. MotionTime and MagneticAccuracy are the only stored
 * values, and they stay at zero until UpdateState copies them from the Java state object. Resume,
 * Stop, the location-manager calls and ResetFilter pass straight through to Java methods of the
 * same name.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sensors
{
    public class GyrocompassPluginAndroid : IGyrocompassPlugin
    {
        private AndroidJavaObject plugin;

        public GyrocompassPluginAndroid()
        {
            MotionTime = 0;
            MagneticAccuracy = 0;
            
            using (var pluginClass = new AndroidJavaClass("com.vitotechnology.plugin.SensorPlugin"))
            {
                this.plugin = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
            }
        }
        
        public bool IsGyrocompassAvailable
        {
            get
            {
                return plugin.Call<bool>("GyroAvailable");
            }
        }

        public Vector3D Acceleration
        {
            get
            {
                // The Java method must return at least three elements, which are read as x, y and
                // z.
                float[] a = plugin.Call<float[]>("Acceleration");

                Vector3D p = new Vector3D(a[0], a[1], a[2]);

                // The raw vector is turned half a turn about X, normalized so only its direction
                // survives, and then has its X mirrored. Gravity applies the same conversion, so
                // both vectors end up in one frame.
                Quaternion q = Quaternion.Euler(180, 0, 0);

                p *= (QuaternionD)q;
                p = p.normalized;
                p.x = -p.x;

                return p;
            }
        }

        public Vector3D Magnetic
        {
            get
            {
                // Unlike Acceleration and Gravity, the magnetic and rotation-rate readings are
                // passed on in the plugin's own axes and magnitude.
                float[] a = plugin.Call<float[]>("Magnetic");

                Vector3D p= new Vector3D(a[0], a[1], a[2]);

                return p;
            }
        }

        public Vector3D Gravity
        {
            get
            {
                float[] a = plugin.Call<float[]>("Gravity");

                Vector3D p =  new Vector3D(a[0], a[1], a[2]);

                Quaternion q = Quaternion.Euler(180, 0, 0);

                p *= (QuaternionD)q;
                p = p.normalized;
                p.x = -p.x;

                return p;
            }
        }

        public float Heading
        {
            get
            {
                float f = plugin.Call<float>("Heading");

                return f;
            }
        }

        public float MagneticDeclination
        {
            get
            {
                float f = plugin.Call<float>("MagneticDeclination");

                return f;
            }
        }

        public Vector3D RotationRate
        {
            get
            {
                float[] a = plugin.Call<float[]>("RotationRate");

                Vector3D p = new Vector3D(a[0], a[1], a[2]);

                return p;
            }
        }
        
        public int MagneticAccuracy { get; private set; }
        
        public double MotionTime { get; private set; }

        public void Resume()
        {
            plugin.Call("Resume");

        }

        public void Stop()
        {
            plugin.Call("Stop");
        }

        public void StartLocationManager()
        {
            plugin.Call("StartLocationManager");
        }

        public void StopLocationManager()
        {
            plugin.Call("StopLocationManager");
        }

        public void ResetFilter()
        {
            plugin.Call("ResetFilter");
        }

        public void UpdateState()
        {
            // Callers need to run this before reading MotionTime or MagneticAccuracy, because
            // those properties change nowhere else.
            AndroidJavaObject state = plugin.Call<AndroidJavaObject>("SensorState");

            MotionTime = state.Get<double>("motionTime");
            MagneticAccuracy = state.Get<int>("magneticAccuracy");
        }

        public QuaternionD Rotation{
            get
            {
                // Expects at least four doubles, which are passed to QuaternionD in order; the
                // half turn about Z is multiplied on the left of the sensor rotation.
                double[] a = plugin.Call<double[]>("GyroRotation");

                QuaternionD p = new QuaternionD(a[0], a[1], a[2], a[3]);

                Quaternion q = Quaternion.Euler(0, 0, 180);

                p = (QuaternionD)q * p;
                return p;
            }
        }
    }
}
