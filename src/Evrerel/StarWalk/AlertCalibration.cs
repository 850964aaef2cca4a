/*
 * Sets localized calibration text and closes itself once the spotter is available and the compass
 * is accurate enough.
 */
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class AlertCalibration : Alert
    {
        public override void Awake()
        {
            base.Awake();
            Text = Localization.Localize("NeedCalibration");
            OkTitle = Localization.Localize("Cancel");
        }
        
        public override void Update()
        {
            base.Update();
            
            var spotter = Evrerel.StarWalk.SkyCore.spotterSwitcher;
            var gyroCompass = Evrerel.StarWalk.SkyCore.gyroCompass;
            // Waits for any running animation to finish, then closes when the compass Accuracy is
            // at least 2.
            if(spotter.IsAvailable && gyroCompass.Accuracy >= 2 && !IsAnimating)
            {
                Close();
            }
        }
    }
}
