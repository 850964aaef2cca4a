/*
 * Enumerates the kinds of sky object, plus three marker values.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public enum SkyObjectType
    {
        None,
        Star,
        Planet,
        Constellation,
        DeepSpace,
        MeteorShower,
        Satellite,
        Asteroid,
        Dwarf,
        Comet,
        Mission,
        UFO,
        /// <summary>
        /// Its value is 12, the number of entries above it.
        /// </summary>
        LastSkyObjectType,
        Undefined
    }
}
