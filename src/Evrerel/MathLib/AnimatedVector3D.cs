/*
 * Blends two Vector3D values as the weighted sum x1*alpha1 + x2*alpha2.
 */
using UnityEngine;

namespace Evrerel.MathLib {
    public class AnimatedVector3D : AnimatedEntity<Vector3D> {
        public override Vector3D Interpolate(Vector3D x1, Vector3D x2, float alpha1, float alpha2) {
            return x1 * alpha1 + x2 * alpha2;
        }
    }
}
