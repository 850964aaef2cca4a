/*
 * Interpolates vectors as the weighted sum x1 * alpha1 + x2 * alpha2.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
    public class AnimatedVector3 : AnimatedEntity<Vector3>
    {
        public override Vector3 Interpolate(Vector3 x1, Vector3 x2, float alpha1, float alpha2)
        {
            return x1 * alpha1 + x2 * alpha2;
        }
    }
}
