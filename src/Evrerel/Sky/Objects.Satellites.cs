using System.Collections.Generic;

namespace Evrerel.Sky
{
    public partial class Objects
    {
        /// <summary>
        /// The satellites loaded so far, by NORAD catalogue number; they are in the map too.
        /// </summary>
        public readonly Dictionary<int, Satellite> satellites = new Dictionary<int, Satellite>();

        /// <summary>
        /// Tells the registry's listeners that satellites were added.
        /// </summary>
        public void UpdateSatellites()
        {
            OnSolarObjectsUpdate();
        }
    }
}
