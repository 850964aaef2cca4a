/*
 * Float animation whose Interpolate returns the weighted sum x1·alpha1 + x2·alpha2.
 */
namespace Evrerel.MathLib
{
    public class AnimatedFloat : AnimatedEntity<float>
    {
        public AnimatedFloat() : base() { }
        public override float Interpolate(float x1, float x2, float alpha1, float alpha2)
        {
            return x1 * alpha1 + x2 * alpha2;
        }
    }
}
