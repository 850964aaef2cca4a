/*
 * Screen that lets the user choose a location on a drum picker. When the confirm button is
 * clicked, it logs an analytics event with the chosen location and passes that location to the
 * SettingLocation callback.
 */
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.LocationService;

namespace Evrerel.Interface
{
    public class LocationPickView : Control
    {
        [SerializeField]
        private SpriteText _warningText;

        public DrumLocationPicker locationPicker;

        public Button confirmButton;

        public System.Action<Location> SettingLocation;

        public LocationPickView() : base()
        {
        }

        public override void Awake()
        {
            base.Awake();

            // Connects the button here rather than in the constructor, because confirmButton is
            // filled in from the scene.
            confirmButton.OnButtonClick = ConfirmButton_OnButtonClick;
        }

        private void ConfirmButton_OnButtonClick(Button button)
        {
            var currentLocation = locationPicker.CurrentLocation;

            Analytics.LogEvent(
                "MenuItem",
                "SelectLocation",
                currentLocation.ToString(true)
            );

            // The analytics event is logged even when no SettingLocation handler is set.
            if (SettingLocation != null)
            {
                SettingLocation(currentLocation);
            }
        }
    }
}
