/*
 * Static sky object whose type always reports Star, adding no state of its own.
 */
using SQLite;
using Evrerel.Sky;
namespace Evrerel.StarWalk
{
    public class StaticStarObject : StaticObject
    {
		public StaticStarObject ()
        {
        }
		
		public override SkyObjectType type {
			get {
				return SkyObjectType.Star;
			}
		}
    }
}
