/*
 * Forwards availability, the watch data and the start, resume and stop calls of
 * IWatchGyrocompassPlugin to a default implementation created in the constructor.
 */
namespace Evrerel.Sensors
{
    public class WatchGyrocompassPlugin : IWatchGyrocompassPlugin
    {
        private IWatchGyrocompassPlugin impl;

        public WatchGyrocompassPlugin()
        {
            impl = new WatchGyrocompassPluginDefault();
        }

        #region Implementation of IWatchGyrocompassPlugin

        public bool IsAvailable { get { return impl.IsAvailable; } }
        public WatchData Data { get { return impl.Data; } }
        public void Resume() { impl.Resume(); }
        public void Start() { impl.Start(); }
        /// <summary>
        /// The soft flag is passed through unchanged.
        /// </summary>
        public void Stop(bool soft) { impl.Stop(soft); }

        #endregion Implementation of IWatchGyrocompassPlugin
    }
}
