using UnityEngine;
using Evrerel.MathLib;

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

        /// <summary>
        /// The spotter button's tap: on where the device has the sensors, off again.
        /// </summary>
        public void Switch()
        {
            On = !On && IsAvailable;
        }

        /// <summary>
        /// While on, the viewer looks out of the device's back with the device's top up: both
        /// turned by the device's attitude (x west, y south, z up), then placed around the observer
        /// (x east, y up, z north).
        /// </summary>
        void Update()
        {
            if (!On)
                return;
            var rotation = SkyCore.gyroCompass.Rotation;
            var horizon = SkyCore.navigator.LookRotation();
            Vector3D back = rotation * Vector3D.back, top = rotation * Vector3D.up;
            SkyCore.skyViewer.Rotation = QuaternionD.LookRotation(horizon * new Vector3D(-back.x, back.z, -back.y), horizon * new Vector3D(-top.x, top.z, -top.y));
        }
    }
}
