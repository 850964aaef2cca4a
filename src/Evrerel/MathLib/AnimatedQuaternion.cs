/*
 * Animates a rotation by spherical interpolation, using only the second weight, which is the
 * progress.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
	public class  AnimatedQuaternion: AnimatedEntity<Quaternion>
	{
		public AnimatedQuaternion(): base(){}

		public override 
			Quaternion Interpolate(Quaternion x1, Quaternion x2, float alpha1, float alpha2)
		{
			return Quaternion.Slerp(x1, x2, alpha2);
		}
	}
}
