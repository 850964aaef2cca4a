/*
 * Loads one orbital reflector object once remote configuration enables it. RequestOrbitalReflector
 * reads the config at once and again on each later fetch until the enabled flag is true. It then
 * reads the satellite id and fake flag, registers and loads a custom satellite category, and waits
 * on RefreshNeeded until that category holds the configured satellite. The match is added to the
 * sky object collections, a prefab instance is built for it, and CreateOrbitalReflectorGameObject
 * is raised with that instance.
 */
using System;
using System.Linq;
using UnityEngine;
using Evrerel;
using Evrerel.Service;
using Evrerel.Sky;

public static class OrbitalReflectorLoader
{
    private const string CategoryName = "OrbitalReflector";
    private const string RemoteConfigEnabledKey = "orbital_reflector_enabled";
    private const string RemoteConfigNoradIdKey = "orbital_reflector_norad_id";
    private const string RemoteConfigNoFakeKey = "orbital_reflector_nofake";
    private const string PrefabPath = "Prefabs/Solar/OrbitalReflector";

    /// <summary>
    /// Configured NORAD id, set by RefreshConfig before RefreshCategory searches for it.
    /// </summary>
    private static int _configNoradId;
    private static Satellite _satellite;
    private static bool _isFake;
    /// <summary>
    /// Guards CreateObject so that repeated category refreshes add the reflector only once.
    /// </summary>
    private static bool _isObjectCreated;

    public static Action<OrbitalReflectorGameObject> CreateOrbitalReflectorGameObject;

    public static void RequestOrbitalReflector() {
        RefreshConfig();
        SubscribeToConfigUpdates();
    }

    private static void SubscribeToConfigUpdates() {
        RemoteConfig.Instance.OnFetchComplete += RefreshConfig;
    }

    private static void UnsubscribeFromConfigUpdates() {
        RemoteConfig.Instance.OnFetchComplete -= RefreshConfig;
    }

    private static void RefreshConfig() {
        var isEnabled = RemoteConfig.Instance.GetValue<bool>(RemoteConfigEnabledKey);
        // While disabled, the subscription stays, so a later fetch retries.
        if (!isEnabled) return;
        UnsubscribeFromConfigUpdates();
        
        _configNoradId = RemoteConfig.Instance.GetValue<int>(RemoteConfigNoradIdKey);
        // Inverted: the reflector is fake unless the nofake value is true.
        _isFake = !RemoteConfig.Instance.GetValue<bool>(RemoteConfigNoFakeKey);
        UpdateCategory();
    }

    private static void UpdateCategory() {
        SatellitesCollection.RegisterCustomCategory(CategoryName);
        SatellitesCollection.RefreshNeeded += RefreshCategory;
        SatellitesCollection.LoadCategory(CategoryName, true, true);
    }

    /// <summary>
    /// Events for other categories are ignored. On a missing category or satellite it logs and
    /// stays subscribed, so a later refresh can try again.
    /// </summary>
    private static void RefreshCategory(string name, bool result) {
        if (name != CategoryName) return;
        var category = SatellitesCollection.FindCategory(name);
        if (category == null) {
            Debug.LogError($"OrbitalReflector.RefreshCategory: Category {name} not found");
            return;
        }

        var satellite = category.satellites.FirstOrDefault(x => x.id == _configNoradId);
        if (satellite == null) {
            Debug.LogError($"OrbitalReflector.RefreshCategory: Satellite with id #{_configNoradId} not found");
            return;
        }

        SatellitesCollection.RefreshNeeded -= RefreshCategory;
        _satellite = satellite;
        CreateObject();
    }

    private static void CreateObject() {
        if (_satellite == null) {
            Debug.Log("OrbitalReflectorLoader.CreateObject with no satellite");
            return;
        }

        if (_isObjectCreated) {
            Debug.Log("OrbitalReflectorLoader.CreateObject: Already created");
            return;
        }

        Debug.Log($"OrbitalReflectorLoader.CreateObject with {_satellite.name}");
        var reflector = new OrbitalReflector(_satellite, _isFake);
        // UFO entries share one list in the map; the list is created holding the reflector when no
        // UFO entry exists yet.
        if (!Objects.Instance.map.TryGetValue(SkyObjectType.UFO, out var reflectors))
            Objects.Instance.map.Add(SkyObjectType.UFO, new() { reflector });
        else
            reflectors.Add(reflector);

        Objects.Instance.solarObjects.Add(reflector);
        CreateGameObject();
        Objects.Instance.OnSolarObjectsUpdate();
        _isObjectCreated = true;
    }

    /// <summary>
    /// Assumes _satellite is set, which CreateObject checks before calling it.
    /// </summary>
    private static void CreateGameObject() {
        _satellite.IsActive = true;
        var prefab = Resources.Load(PrefabPath);
        var go = ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<OrbitalReflectorGameObject>();
        go.Create(CategoryName, _satellite);
        go.IsBought = true;
        CreateOrbitalReflectorGameObject.Raise(go);
    }
}
