/*
 * Fixes the generic animated-entity wrapper to float values, passing the initial value, update
 * callback and owner to the base.
 */
using Evrerel.MathLib;
using System;
using UnityEngine;

namespace Evrerel
{
    public class UnityAnimatedFloat : UnityAnimatedEntity<float, AnimatedFloat>
    {
        public UnityAnimatedFloat(float initialValue, Action<float> animationUpdate, MonoBehaviour owner) :
            base(initialValue, animationUpdate, owner)
        {
        }
    }
}
