/*
 * States holds process-wide view and app settings in static fields and persists them through
 * PlayerPrefs. Load reads every value and derives the tutorial flags. It restores the observer
 * location, subscribes to quality changes, and then calls Save to write the derived state back.
 * The atmosphere, water, horizon, constellation-blink and meteor states are BlockableState objects
 * that combine a stored user switch with named blocks such as "night" or "quality". Only the user
 * switch is saved. Because the night-mode setter and the quality handler use these objects, Load
 * must run before either is used.
 */
using UnityEngine;

namespace Evrerel.StarWalk {
    public class States {
    
        /// <summary>
        /// Defaults to 0.5 when nothing is stored.
        /// </summary>
        public static float magnitude = 0.5f;
        public static float blendLimit = 0.5f;

        public static bool isHere = true;

        public static bool isARMode = false;

        public static bool isConstellationLinesVisible = true;
        public static bool isConstellationImageVisible = true;

        public static bool isOrreryMode = true;

        /// <summary>
        /// Defaults before Load; Load replaces the fields that have keys.
        /// </summary>
        public static float visibleSpectreFade = 1f;
        public static bool isSatellitesVisible = true;
        public static bool isSpectrumBarVisible = true;

        public static bool isSounds = true;
        public static bool isMusic = true;
        public static bool isTrajectoryEnabled = true;
        public static bool shouldShowTutorial = true;

        public static bool isCalendarNotificationsOn = true;
        public static bool isSilentModeNotificationsOn = true;
        public static bool isISSNotificationsOn = false;
        public static bool isIridiumNotitifactionsOn = false;

        public static bool isSpotlightIndexingCompleted = false;

        public static bool isCaptions = true;
        public static bool ShowEcliptic = true;
        public static bool isTelescopeMirrorModeOn = false;

        public static bool shouldShowCustomTutorial = false;
        public static bool shouldShowAugmentedReality = false;

        public static int notificationPermissionRequestLaunchCount;
        public static int notificationPermissionRequestCount;
        public static bool isPrivacyAccepted;
        public static bool isImperial;
        public static bool isFahrenheit;
        public static bool isSiriSkyTonightShortcutDonated;
        public static bool isSiriSkyTonightShortcutSuggested;
        public static bool isSiriSkyTonightShortcutDialogShown;
        public static bool isARSafetyAlertShown;


        /// <summary>
        /// PlayerPrefs key names. Renaming one loses the value stored under the old name, including
        /// the spelling "Eclipctic".
        /// </summary>
        static string magnitudeKey = "Magnitude";
        static string isNightModeKey = "NightMode";
        static string isAtmosphereEnableKey = "Atmosphere";
        static string isHereKey = "Here";
        static string isConstellationLinesVisibleKey = "ConstellationLine";
        static string isConstellationImageVisibleKey = "ConstellationImage";
        static string showEclipticKey = "Eclipctic";
        static string isOrreryModeKey = "OrreryMode";
        static string isSpectrumBarVisibleKey = "SpectrumBar";
        static string isSoundsKey = "Sounds";
        static string isMusicKey = "Music";
        static string shouldShowTutorialKey = "ShowTutorialRED";
        static string shouldShowCustomTutorialKey = "ShowTutorialCustom";

        static string locationIdKey = "LocationId";
        static string locationLatitudeKey = "LocationLatitude";
        static string locationLongitudeKey = "LocationLongitude";

        static string isWaterEnabledKey = "Water";
        static string isHorizonEnabledKey = "Horizon";
        static string isConstellationBlinkEnabledKey = "ConstellationBlink";
        static string isMeteorsEnabledKey = "Meteors";

        static string notificationPermissionRequestLaunchCountKey = "NotificationPermissionRequestLaunchCount";
        static string notificationPermissionRequestCountKey = "NotificationPermissionRequestCount";
        static string isCaptionsKey = "Captions";
        static string isPrivacyAcceptedKey = "PrivacyAccepted";
        static string isImperialKey = "Imperial";
        static string isFahrenheitKey = "Fahrenheit";
        static string isSiriSkyTonightShortcutDonatedKey = "SiriSkyTonightShortcut";
        static string isSiriSkyTonightShortcutSuggestedKey = "SiriSkyTonightShortcutSuggested";
        static string isSiriSkyTonightShortcutDialogShownKey = "SiriSkyTonightShortcutDialogShown";
        static string isARSafetyAlertShownKey = "ARSafetyAlertShown";

        public static bool isLocationServiceEnabled = true;

        public static BlockableState Water { get; private set; }
        public static BlockableState Atmosphere { get; private set; }
        public static BlockableState Horizon { get; private set; }

        public static BlockableState ConstellationBlink { get; private set; }

        public static BlockableState Meteors { get; private set; }

        static bool _isNightMode;
        /// <summary>
        /// The setter updates the HTML colouring and the style mode tag, then adds or removes the
        /// "night" block on the atmosphere, water and horizon states.
        /// </summary>
        public static bool IsNightMode {
            get {
                return _isNightMode;
            }
            set {
                _isNightMode = value;
                TuneHTML.nightColor = _isNightMode;
                Styles.Instance.CurrentModeTag = _isNightMode ? "night" : "normal";
                UpdateVisualEffectsBlock("night", IsNightMode);
            }
        }

        static System.Action tv;
        /// <summary>
        /// Adds or removes the named block on the atmosphere, water and horizon states only;
        /// constellation blink and meteors are not affected.
        /// </summary>
        public static void UpdateVisualEffectsBlock(string block, bool add) {
            States.Atmosphere.UpdateBlock(block, add);
            States.Water.UpdateBlock(block, add);
            States.Horizon.UpdateBlock(block, add);
        }
        
        /// <summary>
        /// A missing key loads as switched on.
        /// </summary>
        static BlockableState LoadBlockable(string key) {
            return new BlockableState(PlayerPrefsEx.GetBool(key, true));
        }

        /// <summary>
        /// Only the user switch is saved; blocks are rebuilt at run time.
        /// </summary>
        static void SaveBlockable(string key, BlockableState value) {
            PlayerPrefsEx.SetBool(key, value.IsUserOn);
        }
        
        public static void Load() {
            Debug.Log("Load states");
            magnitude = PlayerPrefs.GetFloat(magnitudeKey, 0.5f);
            isConstellationLinesVisible = PlayerPrefsEx.GetBool(isConstellationLinesVisibleKey, true);
            isConstellationImageVisible = PlayerPrefsEx.GetBool(isConstellationImageVisibleKey, true);
            ShowEcliptic = PlayerPrefsEx.GetBool(showEclipticKey, true);
            isOrreryMode = PlayerPrefsEx.GetBool(isOrreryModeKey, true);
            // Not read from or written to PlayerPrefs.
            isSatellitesVisible = true; // Always visible
            // This default (false) differs from the field's initial value (true).
            isSpectrumBarVisible = PlayerPrefsEx.GetBool(isSpectrumBarVisibleKey, false);
            isSounds = PlayerPrefsEx.GetBool(isSoundsKey, true);
            isMusic = PlayerPrefsEx.GetBool(isMusicKey, true);
            shouldShowTutorial = PlayerPrefsEx.GetBool(shouldShowTutorialKey, true);
            // The custom tutorial only stays on when the main tutorial is off.
            shouldShowCustomTutorial = PlayerPrefsEx.GetBool(shouldShowCustomTutorialKey, true) && !shouldShowTutorial;
            Atmosphere = LoadBlockable(isAtmosphereEnableKey);
            Water = LoadBlockable(isWaterEnabledKey);
            Horizon = LoadBlockable(isHorizonEnabledKey);

            ConstellationBlink = LoadBlockable(isConstellationBlinkEnabledKey);
            Meteors = LoadBlockable(isMeteorsEnabledKey);
            // Assigned after the blockable states are created, because the setter updates their
            // blocks.
            IsNightMode = PlayerPrefsEx.GetBool(isNightModeKey, false);

            notificationPermissionRequestLaunchCount = PlayerPrefs.GetInt(notificationPermissionRequestLaunchCountKey, 0);
            notificationPermissionRequestCount = PlayerPrefs.GetInt(notificationPermissionRequestCountKey, 0);
            isCaptions = PlayerPrefsEx.GetBool(isCaptionsKey, true);
            isPrivacyAccepted = PlayerPrefsEx.GetBool(isPrivacyAcceptedKey, false);
            isImperial = PlayerPrefsEx.GetBool(isImperialKey, false);
            isFahrenheit = PlayerPrefsEx.GetBool(isFahrenheitKey, false);
            isSiriSkyTonightShortcutDonated = PlayerPrefsEx.GetBool(isSiriSkyTonightShortcutDonatedKey, false);
            isSiriSkyTonightShortcutSuggested = PlayerPrefsEx.GetBool(isSiriSkyTonightShortcutSuggestedKey, false);
            isSiriSkyTonightShortcutDialogShown = PlayerPrefsEx.GetBool(isSiriSkyTonightShortcutDialogShownKey, false);
            isARSafetyAlertShown = PlayerPrefsEx.GetBool(isARSafetyAlertShownKey, false);

            LoadLocation();
            Device.OnQualityChanged += OnQualityChanged;
            // On the first launch of a new version the main tutorial is turned back on while the
            // custom one is pending, so both flags can be true.
            if (Versions.IsNewVersionLaunch && shouldShowCustomTutorial) {
                shouldShowTutorial = true;
            }

            // Writes the derived tutorial flags and location back straight away.
            Save();
        }

        static void OnQualityChanged() {
            Water.UpdateBlock("quality", !FeatureAvailability.SupportWater);
        }

        /// <summary>
        /// Location priority: stored GPS coordinates when isHere is set, then a saved user location
        /// ID, then the stored GPS coordinates as a fallback. Coordinates of exactly (0, 0) count
        /// as none stored.
        /// </summary>
        static void LoadLocation() {
            isHere = PlayerPrefsEx.GetBool(isHereKey, true);

            LocationService.Location gpsLocation = null;
            float gpsLatitude = PlayerPrefs.GetFloat(locationLatitudeKey, 0);
            float gpsLongitude = PlayerPrefs.GetFloat(locationLongitudeKey, 0);
            if (gpsLatitude != 0 || gpsLongitude != 0) {
                gpsLocation = new LocationService.Location(gpsLatitude, gpsLongitude, 100, LocationService.Location.Type.GPS);
                if (isHere) {
                    SkyCore.navigator.GetObserver().CurrentLocation = gpsLocation;
                    return;
                }
            }

            int locationId = PlayerPrefs.GetInt(locationIdKey, -1);
            if (locationId != -1) {
                var location = Evrerel.Sky.ObjectsDB.GetLocation(locationId);
                if (location != null) {
                    // Marked as a user location so that SaveLocation stores its ID.
                    location.type = LocationService.Location.Type.User;
                    SkyCore.navigator.GetObserver().CurrentLocation = location;
                    return;
                }
            }

            if (gpsLocation != null) {
                SkyCore.navigator.GetObserver().CurrentLocation = gpsLocation;
            }
        }

        /// <summary>
        /// Writes coordinates for a GPS location and the ID for a user location. For a null
        /// location or any other type, only isHere is saved.
        /// </summary>
        static void SaveLocation() {
            PlayerPrefsEx.SetBool(isHereKey, isHere);
            var location = SkyCore.navigator.GetObserver().CurrentLocation;
            if (location == null) return;
            if (location.type == LocationService.Location.Type.GPS) {
                PlayerPrefs.SetFloat(locationLatitudeKey, (float)location.Latitude);
                PlayerPrefs.SetFloat(locationLongitudeKey, (float)location.Longitude);
                // Leaving isHere false without an ID makes the next LoadLocation fall back to
                // these coordinates.
                if (!isHere) PlayerPrefs.DeleteKey(locationIdKey);
            }
            if (location.type == LocationService.Location.Type.User) {
                PlayerPrefs.SetInt(locationIdKey, location.id);
            }
        }

        /// <summary>
        /// Writes every persisted value. The night mode and blockable states are read through their
        /// properties, so Load must have run first.
        /// </summary>
        public static void Save() {
            Debug.Log("Save states");
            PlayerPrefs.SetFloat(magnitudeKey, magnitude);
            PlayerPrefsEx.SetBool(isNightModeKey, IsNightMode);
            PlayerPrefsEx.SetBool(isConstellationLinesVisibleKey, isConstellationLinesVisible);
            PlayerPrefsEx.SetBool(isConstellationImageVisibleKey, isConstellationImageVisible);
            PlayerPrefsEx.SetBool(showEclipticKey, ShowEcliptic);
            PlayerPrefsEx.SetBool(isOrreryModeKey, isOrreryMode);
            PlayerPrefsEx.SetBool(isSpectrumBarVisibleKey, isSpectrumBarVisible);
            PlayerPrefsEx.SetBool(isSoundsKey, isSounds);
            PlayerPrefsEx.SetBool(isMusicKey, isMusic);
            PlayerPrefsEx.SetBool(shouldShowTutorialKey, shouldShowTutorial);
            PlayerPrefsEx.SetBool(shouldShowCustomTutorialKey, shouldShowCustomTutorial);
            PlayerPrefs.SetInt(notificationPermissionRequestLaunchCountKey, notificationPermissionRequestLaunchCount);
            PlayerPrefs.SetInt(notificationPermissionRequestCountKey, notificationPermissionRequestCount);
            PlayerPrefsEx.SetBool(isCaptionsKey, isCaptions);
            PlayerPrefsEx.SetBool(isPrivacyAcceptedKey, isPrivacyAccepted);
            PlayerPrefsEx.SetBool(isImperialKey, isImperial);
            PlayerPrefsEx.SetBool(isFahrenheitKey, isFahrenheit);
            PlayerPrefsEx.SetBool(isSiriSkyTonightShortcutDonatedKey, isSiriSkyTonightShortcutDonated);
            PlayerPrefsEx.SetBool(isSiriSkyTonightShortcutSuggestedKey, isSiriSkyTonightShortcutSuggested);
            PlayerPrefsEx.SetBool(isSiriSkyTonightShortcutDialogShownKey, isSiriSkyTonightShortcutDialogShown);
            PlayerPrefsEx.SetBool(isARSafetyAlertShownKey, isARSafetyAlertShown);
            SaveBlockable(isAtmosphereEnableKey, Atmosphere);
            SaveBlockable(isWaterEnabledKey, Water);
            SaveBlockable(isHorizonEnabledKey, Horizon);
            SaveBlockable(isConstellationBlinkEnabledKey, ConstellationBlink);
            SaveBlockable(isMeteorsEnabledKey, Meteors);
            
            SaveLocation();
        }
    }

}
