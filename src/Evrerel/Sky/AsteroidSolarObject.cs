/*
 * Asteroid type of small solar object that reports the "Asteroids" type identifier and loads a
 * search icon named after the object's tag, falling back to a generic asteroid icon.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class AsteroidSolarObject : SmallSolarObject
	{
        public AsteroidSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical, baseObject) {
        }

        public override string TypeIdentifier {
			get {
                return "Asteroids";
			}
		}

    	public override Texture Icon {
            get {
			    // On screens whose pixel scale is 2 or more, the "@2x" variant is loaded for both
			    // the tagged icon and the fallback.
			    var scale = Utils.PixelScale() >= 2 ? "@2x" : string.Empty;
		        var result = Resources.Load("Textures/Interface/Search/Asteroids/" + tag + scale) as Texture;
		        if(result == null) {
		            result = Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + scale) as Texture;
		            
		        }
                return result;
            }
		}
	}
}
