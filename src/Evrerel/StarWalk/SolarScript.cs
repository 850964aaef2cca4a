using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The solar system of the Sky scene ("Sky/Solar"). Every frame it runs the time manager and
    /// moves the sky's objects to its JD for the navigator's observer; its bodies are visible while
    /// the viewer needs them.
    /// </summary>
    public partial class SolarScript : MonoBehaviour
    {
        /// <summary>
        /// The info screen's fade, as the solar bodies take it.
        /// </summary>
        public static float infoFade = 1;

        void Awake()
        {
            SkyCore.solar = this;
            Objects.Instance.Update(TimeManager.Instance.JD, SkyCore.navigator, SkyCore.skyViewer);
        }

        void Update()
        {
            var time = StarWalkTimeManager.Instance;
            double JD = time.Update(time.JDspeed, time.NowMode, false);
            Objects.Instance.Update(JD, SkyCore.navigator, SkyCore.skyViewer);
            foreach (var body in gameObjects)
                body.IsVisible = SkyCore.skyViewer.IsNeeded(body.solarObject);
            infoFade = InfoState.infoFade;
        }
    }
}
