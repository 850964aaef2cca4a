/*
 * Holds the store item ID constants and builds an item's unlock key by prefixing its ID. For
 * example, UnlockString(DSOStoreID) gives "UNLOCK_SWStore.DSO".
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
public class StoreUtils
{
    public const string ConstellationsStoreID = "SWStore.Constellations";
    public const string ExtendedSolarSystemStoreID = "SWStore.ExtSS";
    public const string DSOStoreID = "SWStore.DSO";
    public const string SatellitesStoreID = "SWStore.Satellites";
    public const string SkypackStoreID = "SWStore.Skypack";
    public const string REDStoreID = "SWStore.RED";
    public const string PlanetsUpgradeStoreID = "SWStore.PlanetsUpgrade";
    public const string UnlockPrefix = "UNLOCK_";
    public const string UnlockStoreID = "SWStore.Unlock";
    public const string UnlockAndSkypackStoreID = "SWStore.UnlockAndSkypack";

    /// <summary>
    /// A null StoreID concatenates as an empty string, giving the prefix alone.
    /// </summary>
    public static string UnlockString(string StoreID)
    {
        return UnlockPrefix + StoreID;
    }
}
}
