/*
 * Interpolates double-precision quaternion values by spherical interpolation, using only the
 * second weight.
 */
namespace Evrerel.MathLib
{
	public class AnimatedQuaternionD : AnimatedEntity<QuaternionD>
	{
		public override QuaternionD Interpolate(QuaternionD x1, QuaternionD x2, float alpha1, float alpha2) 
		{ 
			return QuaternionD.Slerp(x1, x2, alpha2);
		}
	}	
}
