/*
 * Subclasses FlurryScript and sets its ApiKey property in the constructor.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class StarWalkFlurryScript : FlurryScript
	{
		public StarWalkFlurryScript()
		{
			ApiKey = "YOUR_FLURRY_API_KEY";
		}
	}
}
