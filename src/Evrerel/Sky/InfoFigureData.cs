/*
 * Holds an asset-configured list of info keys and resolves each one against an object into a
 * display value. Only keys with non-empty values are kept, in Keys and Values as parallel arrays.
 * Keys get unit suffixes for imperial and Fahrenheit settings before lookup. Both arrays stay
 * empty until UpdateObjectData runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky {
    [CreateAssetMenu(fileName = "Figure", menuName = "Data/InfoFigure")]
    public class InfoFigureData : ScriptableObject {
        readonly static HashSet<string> ValueCanBeInImperialUnits = new HashSet<string> {
            "METEOR_SPEED", "DISTANCE_FROM_EARTH", "AVG_DISTANCE_FROM_EARTH", "RADIUS", "VOLUME", "DENSITY", "SURFACE", "GRAVITY", "DISTANCE_FROM_SUN", "ORBIT", "MASS", "ELEV"
        };
        readonly static HashSet<string> MissionValueCanBeInImperialUnits = new HashSet<string> {
            "MISSION_SIZE", "MISSION_MASS"
        };
        readonly static HashSet<string> ValueTemperatureUnits = new HashSet<string> {
            "TEMPERATURE", "TEMPERATURE_HIGH", "TEMPERATURE_LOW", "TEMPERATURE_AVG"
        };
        /// <summary>
        /// Serialized configuration. objectKeys and objectValues are runtime results replaced on
        /// each UpdateObjectData.
        /// </summary>
        [SerializeField]
        string[] keys = new string[0];
        string[] objectKeys = new string[0];
        string[] objectValues = new string[0];

        public string[] Keys { get { return objectKeys; } }
        public string KeyTag(string key) { return key + "_TAG_NAME"; }
        public string[] Values { get { return objectValues; } }
        public bool IsEmpty { get { return objectKeys.Length == 0; } }
        /// <summary>
        /// Missions and satellites take _IMPERIAL or _METRIC for size and mass. Other
        /// imperial-capable keys get _IMP in imperial and no suffix in metric, so RADIUS becomes
        /// RADIUS_IMP or stays RADIUS.
        /// </summary>
        string ImperialPostfix(string key, IInfoObject obj, bool isImperial) {
            if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite) {
                if (MissionValueCanBeInImperialUnits.Contains(key))
                    return isImperial ? "_IMPERIAL" : "_METRIC";
            }
            if (ValueCanBeInImperialUnits.Contains(key))
                return isImperial ? "_IMP" : string.Empty;
            return string.Empty;
        }

        bool IsTemperature(string key) {
            return ValueTemperatureUnits.Contains(key);
        }
        public void UpdateObjectData(IInfoObject obj, INavigator navigator, bool isImperial, bool isFahrenheit) {
            var objKeysList = new List<string>();
            var objsValList = new List<string>();
            foreach (string key in keys) {

                var realKey = key;
                realKey += ImperialPostfix(key, obj, isImperial);
                // Applied after the unit suffix; for example, TEMPERATURE_HIGH becomes
                // TEMPERATURE_HIGH_F under Fahrenheit. Temperature keys are in neither imperial
                // set, so only this suffix applies to them.
                if (IsTemperature(key))
                    realKey += isFahrenheit ? "_F" : "_C";

                string value = obj.GetValueForKey(realKey, TimeManager.Instance.JD, Objects.sun, navigator);

                if (!string.IsNullOrEmpty(value)) {
                    // Stores the unsuffixed key. For solar objects, keys starting with
                    // AVERAGE_DISTANCE_FROM_PARENT have PARENT replaced by the uppercased parent
                    // name at the current JD.
                    objKeysList.Add((key.StartsWith("AVERAGE_DISTANCE_FROM_PARENT") && obj is SolarObject) ? key.Replace("PARENT", (obj as SolarObject).baseObject.ParentName(TimeManager.Instance.JD).ToUpper()) : key);
                    objsValList.Add(value);
                }
            }
            objectKeys = objKeysList.ToArray();
            objectValues = objsValList.ToArray();
        }


    }
}
