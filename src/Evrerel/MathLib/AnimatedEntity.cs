/*
 * Drives a value of type T from src to target over wholeTime seconds, advanced by repeated Update
 * calls. StartAnimation resets a countdown and Update shrinks it, optionally easing the elapsed
 * fraction before the subclass Interpolate blends the two ends; once finished, Update keeps
 * returning target.
 */
using System;

namespace Evrerel.MathLib
{
	public abstract class AnimatedEntity<T>
	{
		public delegate void OnFinishDelegate();

		/// <summary>
		/// Fraction of the animation still to run, counted down from 1 to 0.
		/// </summary>
		private float time;
		private float progress;
		private bool processing;
		public OnFinishDelegate OnFinish;
		public Curve curve;

		public abstract T Interpolate(T x1, T x2, float alpha1, float alpha2);

		public T target = default(T);
		public T src = default(T);
		private T current = default(T);
		public float wholeTime = 1.0f;

		protected AnimatedEntity(){}
		
		public void StopAnimation ()
		{
			if (processing)
			{
				processing = false;
				if (OnFinish != null) OnFinish();
			}
		}

		public void StartAnimation (T targetEntity, T srcEntity, Curve animationCurve = Curve.NonLinear, 
		                               float animationTime = 1.0f)
		{
		  time = 1.0f;
		  progress = 0;
		  target = targetEntity;
		  current = src = srcEntity;
		  wholeTime = animationTime;
		  curve = animationCurve;
		  processing = true;

		  // A zero duration snaps to target and fires OnFinish before returning.
		  if (wholeTime == 0)
		  {
			  time = 0;
			  progress = 1;
			  current = target;
			  StopAnimation();
		  }
		}

		/// <summary>
		/// When time reaches zero inside a call it returns target, but StopAnimation and OnFinish
		/// run only on the next call.
		/// </summary>
		public T Update(float deltaTime)
		{
			if (time == 0)
			{
				StopAnimation();
			}

			if (time == 0){
				return current = target;
			}
		  
			if (wholeTime > 0)
			{
				time = UnityEngine.Mathf.Max(0.0f, time - deltaTime / wholeTime);

				if (time > 0)
				{
					progress = 1.0f - time;
					if (curve == Curve.NonLinear) 
						progress = UnityEngine.Mathf.Cos((1.0f - progress) * UnityEngine.Mathf.PI) * 0.5f + 0.5f;
					return current = Interpolate(src, target, 1.0f - progress, progress);
				}

			}

			time = 0;
			progress = 1.0f;
			return current = target;
		}

		public bool Processing { get { return processing;} }
		public T Current { get { return current; } }

		public float Progress { get {return progress;} }
		public float PartElapsed { get {return 1.0f - time;} }
		public float PartLeft { get { return time; } }
	}
}
