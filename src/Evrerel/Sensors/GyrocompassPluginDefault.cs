/*
 * Implements the gyrocompass interface with no device behind it. It reports the gyrocompass as
 * available, yet every reading is a zero vector, a zero number or the identity rotation, and every
 * control method returns without doing anything. A caller that trusts IsGyrocompassAvailable
 * therefore sees a device that never moves.
 */
using Evrerel.MathLib;

namespace Evrerel.Sensors
{
    public class GyrocompassPluginDefault : IGyrocompassPlugin
    {
        public bool IsGyrocompassAvailable
        {
            get
            {
                return true;
            }
        }

        public Vector3D Acceleration => Vector3D.zero;
        
        public QuaternionD Rotation => QuaternionD.identity;

        public Vector3D Magnetic => Vector3D.zero;

        public Vector3D Gravity => Vector3D.zero;

        public float Heading => 0f;

        public float MagneticDeclination => 0f;

        public Vector3D RotationRate => Vector3D.zero;

        public int MagneticAccuracy => 0;

        public double MotionTime => 0.0;

        public void ResetFilter()
        {
        }

        public void Resume()
        {
        }

        public void StartLocationManager()
        {
        }

        public void Stop()
        {
        }

        public void StopLocationManager()
        {
        }

        public void UpdateState()
        {
        }
    }
}
