/*
 * Implements the watch interface as unavailable, returns a new empty WatchData on every read and
 * ignores Start, Resume and Stop.
 */
using Evrerel.MathLib;

namespace Evrerel.Sensors
{
    public class WatchGyrocompassPluginDefault : IWatchGyrocompassPlugin
    {
        public bool IsAvailable
        {
            get
            {
                return false;
            }
        }

        public WatchData Data => new WatchData();

        public void Start()
        {
        }

        public void Resume()
        {

        }

        public void Stop(bool soft)
        {
        }
    }
}
