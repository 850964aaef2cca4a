/*
 * Composable time-driven animations, each stepped by calling Update with the elapsed time every
 * frame. Update forwards to UpdateImpl only while HasEnded is false, so a finished animator
 * ignores later updates. The static factories build four kinds: a one-shot action, a linear
 * interpolation reported through a callback, a queue that runs its children one after another, and
 * a parallel group that steps every child each frame and ends once all of them have ended.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Evrerel
{
    public abstract class Animator
    {
        public abstract bool HasEnded { get; }

        public void Update(float deltaTime)
        {
            // This guard means subclasses get no UpdateImpl after ending. QueueAnimator depends on
            // it, because its CurrentAnimator would index past the array once the queue has ended.
            if (!HasEnded)
                UpdateImpl(deltaTime);
        }

        protected abstract void UpdateImpl(float deltaTime);

        public static Animator Single(Action action)
        {
            return new SingleAnimator(action);
        }

        /// <summary>
        /// Speed is in units of x per unit of time, and the duration is |x1 - x0| / speed. For
        /// example, going from 0 to 10 at speed 5 lasts 2.
        /// </summary>
        public static Animator Lerp(float x0, float x1, float speed, Action<float> action)
        {
            return new LerpAnimator(x0, x1, speed, action);
        }

        public static Animator Queue(params Animator[] animators)
        {
            return new QueueAnimator(animators);
        }

        public static Animator Parallel(params Animator[] animators)
        {
            return new ParallelAnimator(animators);
        }
    }

    class SingleAnimator : Animator
    {
        /// <summary>
        /// Set by the first update, so the action runs exactly once.
        /// </summary>
        private bool _hasEnded;
        private Action _action;

        public SingleAnimator(Action action)
        {
            _hasEnded = false;
            _action = action;
        }

        public override bool HasEnded
        {
            get { return _hasEnded; }
        }

        protected override void UpdateImpl(float deltaTime)
        {
            // The flag is set before the action runs, so the animator counts as ended even if the
            // action throws.
            _hasEnded = true;
            _action();
        }
    }

    class LerpAnimator : Animator
    {
        private float _x0, _x1;
        private float _currentTime, _duration;
        private Action<float> _action;

        public LerpAnimator(float x0, float x1, float speed, Action<float> action)
        {
            _x0 = x0;
            _x1 = x1;
            _currentTime = 0f;
            // Example: x0 = 0, x1 = 10, speed = 5 gives a duration of 2. If x0 equals x1 and speed
            // is nonzero, the duration is 0, HasEnded is true at once, and the action is never
            // called.
            _duration = Math.Abs(x0 - x1) / speed;
            _action = action;
        }

        public override bool HasEnded
        {
            get { return _currentTime >= _duration; }
        }

        protected override void UpdateImpl(float deltaTime)
        {
            _currentTime += deltaTime;
            // The step that reaches or passes the duration reports exactly x1 instead of an
            // interpolated value. With a duration of 2, updates of 0.5 report 2.5 and 5 for a
            // 0-to-10 lerp, and so on up to 10 at the fourth step.
            _action(HasEnded ? _x1 : Mathf.Lerp(_x0, _x1, _currentTime / _duration));
        }
    }

    class QueueAnimator : Animator
    {
        private Animator[] _animators;
        private int _currentAnimatorIndex;
        
        public QueueAnimator(params Animator[] animators)
        {
            _animators = animators;
            _currentAnimatorIndex = 0;
        }

        public override bool HasEnded
        {
            // The queue ends once the index passes the last child, so an empty queue has ended
            // from the start.
            get { return _currentAnimatorIndex >= _animators.Length; }
        }

        protected override void UpdateImpl(float deltaTime)
        {
            // Only the current child advances on each call. When it ends, the index moves on, but
            // the next child starts on the following Update and gets none of this frame's
            // deltaTime.
            CurrentAnimator.Update(deltaTime);
            if (CurrentAnimator.HasEnded)
                ++_currentAnimatorIndex;
        }

        private Animator CurrentAnimator
        {
            get { return _animators[_currentAnimatorIndex]; }
        }
    }

    class ParallelAnimator : Animator
    {
        private Animator[] _animators;

        public ParallelAnimator(params Animator[] animators)
        {
            _animators = animators;
        }

        public override bool HasEnded
        {
            // All() on an empty array is true, so an empty parallel group has ended immediately.
            get { return _animators.All(x => x.HasEnded); }
        }

        protected override void UpdateImpl(float deltaTime)
        {
            // Children that have already ended ignore Update through the base guard, while the
            // others all get the same deltaTime.
            foreach (var animator in _animators)
                animator.Update(deltaTime);
        }
    }
}
