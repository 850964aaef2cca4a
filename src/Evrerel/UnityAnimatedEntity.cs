/*
 * Animates a value of type T by running an AnimatedEntity in a coroutine on the owner
 * MonoBehaviour and passing each frame's value to a callback. Each ChangeValue starts from the
 * current value and increments an id. An older coroutine sees the new id after its next frame,
 * reports completion(false) and stops.
 */
using System;
using System.Collections;
using Evrerel.MathLib;

namespace Evrerel
{
    public class UnityAnimatedEntity<T, TAnimation>
        where TAnimation : AnimatedEntity<T>, new()
    {

        /// <summary>
        /// Setting Value animates with zero duration.
        /// </summary>
        public T Value
        {
            get
            {
                return _animation.Current;
            }
            set
            {
                ChangeValue(value);
            }
        }

        public T Target { get; private set; }

        /// <summary>
        /// The owner runs the coroutines, so it is required. The initial value is set through a
        /// zero-length animation.
        /// </summary>
        public UnityAnimatedEntity(T initialValue, Action<T> animationUpdate, UnityEngine.MonoBehaviour owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            _owner = owner;
            _animationUpdate = animationUpdate;
            ChangeValue(initialValue);
        }

        public void ChangeValue(T targetValue, float animationDuration = 0.0f, Action<bool> completion = null)
        {
            Target = targetValue;

            T srcValue = _animation.Current;
            T dstValue = targetValue;

            _owner.StartCoroutine(AnimationCoroutine(srcValue, dstValue, animationDuration, completion));
        }

        private IEnumerator AnimationCoroutine(T src, T dst, float animationDuration, Action<bool> completion)
        {
            // The id is taken before the first yield; any later ChangeValue increments the counter
            // and cancels this run.
            int animId = ++_animationId;
            _animation.StartAnimation(dst, src, Curve.NonLinear, animationDuration);

            var value = src;
            while (_animation.Processing)
            {
                if (_animationUpdate != null)
                    _animationUpdate(value);

                yield return null;

                if (animId != _animationId)
                {
                    if (completion != null)
                        completion(false);

                    yield break;
                }

                value = _animation.Update(UnityEngine.Time.deltaTime);
            }

            // The final callback gets exactly dst, whatever the last interpolated step was.
            value = dst;
            if (_animationUpdate != null)
                _animationUpdate(value);

            if (completion != null)
                completion(true);
        }

        private TAnimation _animation = new TAnimation();
        private int _animationId;

        private Action<T> _animationUpdate;
        private UnityEngine.MonoBehaviour _owner;
    }
}
