using Evrerel.MathLib;
using Evrerel.Sensors;

namespace Evrerel.StarWalk
{
    public static partial class SkyCore
    {
        /// <summary>
        /// The device's compass, made when first asked for.
        /// </summary>
        public static GyroCompass gyroCompass
        {
            get { return _gyroCompass ?? (_gyroCompass = new GyroCompass()); }
        }

        static GyroCompass _gyroCompass;
    }
}

namespace Evrerel.Sensors
{
    /// <summary>
    /// The compass over the device's motion and magnetic sensors, which run from its creation.
    /// </summary>
    public class GyroCompass
    {
        private IGyrocompassPlugin plugin;

        public GyroCompass()
        {
            plugin = new GyrocompassPlugin();
            plugin.Resume();
        }

        /// <summary>
        /// Degrees clockwise from north that the top of the device points to.
        /// </summary>
        public float Heading()
        {
            return plugin.Heading;
        }

        /// <summary>
        /// The device's attitude in the app's frame: from its axes (x right, y up the screen, z out
        /// of it) to west, south, up.
        /// </summary>
        public QuaternionD Rotation
        {
            get { return plugin.Rotation; }
        }

        /// <summary>
        /// The magnetic sensor's accuracy as the sensors last reported it: 0 (unreliable) to 3 (high).
        /// </summary>
        public int Accuracy
        {
            get
            {
                plugin.UpdateState();
                return plugin.MagneticAccuracy;
            }
        }
    }
}
