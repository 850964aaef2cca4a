/*
 * Blends two Vector4D values as the weighted sum x1*alpha1 + x2*alpha2.
 */
using UnityEngine;

namespace Evrerel.MathLib {
    public class AnimatedVector4D : AnimatedEntity<Vector4D> {
        public override Vector4D Interpolate(Vector4D x1, Vector4D x2, float alpha1, float alpha2) {
            return x1 * alpha1 + x2 * alpha2;
        }
    }
}
