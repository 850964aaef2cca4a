/*
 * Holds store product identifiers as string constants, along with a helper that builds unlock keys
 * from them.
 */
namespace Evrerel.StarWalk
{
    public class StoreStrings
    {
        public const string ConstellationsStoreID = ("SWStore.Constellations");
        public const string ExtendedSolarSystemStoreID = ("SWStore.ExtSS");
        public const string DSOStoreID = ("SWStore.DSO");
        public const string SatellitesStoreID = ("SWStore.Satellites");
        public const string SkypackStoreID = ("SWStore.Skypack");
        public const string REDStoreID = ("SWStore.RED");
        public const string PlanetsUpgradeStoreID = ("SWStore.PlanetsUpgrade");

        /// <summary>
        /// Prepended by UnlockString and carries its own trailing underscore.
        /// </summary>
        public const string UnlockPrefix = ("UNLOCK_");
        public const string UnlockStoreID = ("SWStore.Unlock");
        public const string UnlockAndSkypackStoreID = ("SWStore.UnlockAndSkypack");
        public const string UnlockAndSkypackSaleStoreID = ("SWStore.UnlockAndSkypackSale");

        public const string SWKMoviesStoreID = ("SWStore.SWKMovies");

        public const string EldebexTelescopeFeatureID = ("Eldebex.Telescope");

        /// <summary>
        /// For example, UnlockString(DSOStoreID) gives "UNLOCK_SWStore.DSO". A null ID concatenates
        /// as empty and gives just "UNLOCK_".
        /// </summary>
        public static string UnlockString(string StoreID)
        {
            return UnlockPrefix + StoreID;
        }
    }
}
