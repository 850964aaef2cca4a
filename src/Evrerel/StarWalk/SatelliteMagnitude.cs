
/*
 * Holds a float magnitude value keyed by an integer satellite identifier.
 */
namespace Evrerel.StarWalk
{
    public class SatelliteMagnitude
    {
        public int noradID {set;get;}
        public float stdmag {set;get;}
    }
}
