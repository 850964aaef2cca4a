/*
 * Binds the generic animated entity to Vector3 and MathLib's animated vector, passing through the
 * start value, update callback and owner.
 */
using System;
using UnityEngine;

namespace Evrerel
{
    public class UnityAnimatedVector3 : UnityAnimatedEntity<Vector3, MathLib.AnimatedVector3>
    {
        public UnityAnimatedVector3(Vector3 initialValue, Action<Vector3> animationUpdate, MonoBehaviour owner): 
        base(initialValue, animationUpdate, owner)
        {
        }
    }
}
