using UnityEngine;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The star spotter: with it on, the sky follows the way the device points.
    /// </summary>
    public class StarSpotterSwitcher : MonoBehaviour
    {
        public bool On { get; set; }

        /// <summary>
        /// The device has the sensors the spotter needs.
        /// </summary>
        public bool IsAvailable
        {
            get { return SystemInfo.supportsGyroscope; }
        }

        void Awake()
        {
            SkyCore.spotterSwitcher = this;
        }
    }
}
