namespace Evrerel.StarWalk
{
    public partial class SolarScript
    {
        /// <summary>
        /// The store's extended solar system (asteroids, comets, dwarf planets) is bought.
        /// </summary>
        public bool IsSmallSolarObjectsBought
        {
            get { return StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS").State != StoreItemState.Stored; }
        }
    }
}
