/*
 * Implemented by components that take a night coefficient through SetNightCoef.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
	public interface INightMode
	{
        void SetNightCoef(float nightCoef);
	}
}
