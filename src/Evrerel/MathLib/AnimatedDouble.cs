/*
 * Blends two doubles for AnimatedEntity animations as a sum weighted by the two given weights.
 */
namespace Evrerel.MathLib {
public class AnimatedDouble : AnimatedEntity<double>
{
    public AnimatedDouble()
    {
    }
    
    public override double Interpolate(double x1, double x2, float alpha1, float alpha2)
    {
        return x1 * alpha1 + x2 * alpha2;
    }
}

}
