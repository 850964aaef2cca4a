/*
 * Shows satellites in the sky as prefab instances. Start subscribes to the collection's refresh
 * event and loads the first priority category; each refresh of that category passes its satellites
 * to AddSatellite, which skips any already shown. LateUpdate then updates every created object's
 * visibility each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// Shows in the sky the satellites of the main category and those picked in search.
    /// </summary>
    public class SatellitesScript : MonoBehaviour
    {
        public GameObject satellitePrefab;

        /// <summary>
        /// Grows in step with satelliteObjects, so the same index in both lists refers to the same
        /// satellite.
        /// </summary>
        public List<Satellite> satellitesOnScreen = new List<Satellite>();
        List<SatelliteGameObject> satelliteObjects = new List<SatelliteGameObject>();

        /// <summary>
        /// The main category comes from the cache at once, then from the server when it is newer.
        /// </summary>
        void Start()
        {
            SatellitesCollection.RefreshNeeded += HandleRefreshNeeded;
            SatellitesCollection.LoadCategory(SatellitesCollection.priorityCategories[0], true);
        }

        void OnDestroy()
        {
            // The event is static, so without this it would keep calling a destroyed script.
            SatellitesCollection.RefreshNeeded -= HandleRefreshNeeded;
        }

        void HandleRefreshNeeded(string name, bool result)
        {
            if (name != SatellitesCollection.priorityCategories[0])
                return;
            foreach (var satellite in SatellitesCollection.FindCategory(name).satellites)
                AddSatellite(satellite);
        }

        public void AddSatellite(Satellite satellite)
        {
            // A repeated refresh sends the same satellites again; this check keeps each to one
            // object.
            if (satellitesOnScreen.Contains(satellite))
                return;
            var satelliteObject = ((GameObject)Instantiate(satellitePrefab, transform)).GetComponent<SatelliteGameObject>();
            satelliteObject.Create(satellite);
            // Colors are read once, when the object is created.
            satelliteObject.UpdateColors(Styles.Instance.ColorByKey("objectSatelliteSprite"), Styles.Instance.ColorByKey("objectSatelliteTailSprite"), Styles.Instance.ColorByKey("object"));
            satellitesOnScreen.Add(satellite);
            satelliteObjects.Add(satelliteObject);
        }

        void LateUpdate()
        {
            foreach (var satelliteObject in satelliteObjects)
                satelliteObject.UpdateVisibility();
        }
    }
}
