using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sensors
{
    /// <summary>
    /// Forwards every member to the implementation chosen in the constructor: the Android one on
    /// the device, the default one elsewhere.
    /// </summary>
    public class GyrocompassPlugin : IGyrocompassPlugin
    {
        private IGyrocompassPlugin impl;

        public GyrocompassPlugin()
        {
            // impl is set only here, so every forwarded member relies on this construction.
#if UNITY_ANDROID && !UNITY_EDITOR
            impl = new GyrocompassPluginAndroid();
#else
            impl = new GyrocompassPluginDefault();
#endif
        }

        #region Implementation of IGyrocompassPlugin

        public bool IsGyrocompassAvailable { get { return impl.IsGyrocompassAvailable; } }
        public Vector3D Acceleration { get { return impl.Acceleration; } }
        public QuaternionD Rotation { get { return impl.Rotation; } }
        public Vector3D Magnetic { get { return impl.Magnetic; } }
        public Vector3D Gravity { get { return impl.Gravity; } }
        public float Heading { get { return impl.Heading; } }
        public float MagneticDeclination { get { return impl.MagneticDeclination; } }
        public Vector3D RotationRate { get { return impl.RotationRate; } }
        public int MagneticAccuracy { get { return impl.MagneticAccuracy; } }
        public double MotionTime { get { return impl.MotionTime; } }
        public void ResetFilter() { impl.ResetFilter(); }
        public void Resume() { impl.Resume(); }
        public void StartLocationManager() { impl.StartLocationManager(); }
        public void Stop() { impl.Stop(); }
        public void StopLocationManager() { impl.StopLocationManager(); }
        public void UpdateState() { impl.UpdateState(); }

        #endregion Implementation of IGyrocompassPlugin
    }
}
