using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;

using System;

namespace Evrerel.StarWalk
{
	// a shared integer between sky controller and world controller and sun controller and moon..., fds + all other stuff in the future
	// that next frame should be forced to stop unlimited acceleration, thay's speed of time at star walk
	public class StarWalkTimeManager : TimeManager
	{
		public StarWalkTimeManager() : base()
		{
			// store precise speeding at JD
			continuousJD = _JD;
		}

		/** this singleton is owned by time manager tick **/
		static public new StarWalkTimeManager Instance
		{
			get
			{
				// Any plain TimeManager instance, including one assigned through the setter, is
				// replaced on the next get, and its state is lost.
				if (!(TimeManager._instance is StarWalkTimeManager))
					TimeManager._instance = new StarWalkTimeManager();

				return TimeManager._instance as StarWalkTimeManager;
			}
			set
			{
				TimeManager._instance = value;
			}
		}

		// precise time at seconds, to vary speeds, float jd speed variable has been constant
		double continuousJD;

		// filtered requested speed
		double filteredJDspeed;
		double filteredJDstep;
		int quantization;

		/// <summary>
		/// Each frame moves 20% toward the new value, so after 10 steady frames about 11% of a
		/// change remains. The filter counts frames, not seconds.
		/// </summary>
		const double FILT_OLD = 0.8;
		const double FILT_NEW = 0.2;

		// update should be called every Update to update this time manager
		public double Update(double desiredJDspeed, bool nowMode, bool continuousMode)
		{
			_nowJD = TimeUtils.GetNowJD();
			_JDspeed = MathEx.clamp(desiredJDspeed, -MaxSpeed, MaxSpeed);

			_nowMode = nowMode;

			if (nowMode)
			{
				this.quantization = 0;
				this.filteredJDspeed = 0;
				this.filteredJDstep = 0;
				this.continuousJD = NowJD;
				JD = continuousJD;
			}
			else
			{
				desiredJDspeed = Math.Abs(_JDspeed);
				// A zero requested or clamped speed resets both filters at once, so stopping
				// leaves no tail.
				this.filteredJDspeed = desiredJDspeed == 0 || _JDspeed == 0 ? 0 : this.filteredJDspeed * FILT_OLD + desiredJDspeed * FILT_NEW;
				this.filteredJDstep = desiredJDspeed == 0 || _JDspeed == 0 ? 0 : this.filteredJDstep * FILT_OLD + _JDspeed * Time.deltaTime * FILT_NEW;

				// Thresholds scale with Application.targetFrameRate; at 60 fps, qday is about 0.86
				// and qmonth about 626. At a rate of 0 or below, both are non-positive, so only
				// continuousMode keeps smooth motion.
				double qday = Application.targetFrameRate * 1.0 / 70;
				double qmonth = Application.targetFrameRate * 365.0 / 35;

				// This is hysteresis: a stepped mode is left only when the speed falls below half
				// its entry threshold, so a speed near a threshold does not flip modes every
				// frame.
				if (this.quantization == 0 && filteredJDspeed < qday || this.quantization > 0 && filteredJDspeed < qday / 2 || continuousMode)
				{
					this.quantization = 0;
					continuousJD = _JD + filteredJDstep;
					JD = continuousJD;
				}
				else if (this.quantization <= 1 && filteredJDspeed < qmonth || this.quantization > 1 && filteredJDspeed < qmonth / 2)
				{
					this.quantization = 1;
					// Each frame advances at least 1/3 day, so a whole-day jump appears within
					// about three frames. JD snaps to the nearest whole day from _JD; for example,
					// a gap of 0.67 gives a shift of 1.
					continuousJD += Math.Sign(filteredJDstep) * Math.Max(Math.Abs(filteredJDstep), 1.0 / 3);
					double shift = Math.Floor(continuousJD - _JD + 0.5);
					JD = _JD + shift;
				}
				else
				{
					this.quantization = 2;
					// These are fixed 365-day steps, advancing at least a third of a year per
					// frame.
					continuousJD += Math.Sign(filteredJDstep) * Math.Max(Math.Abs(filteredJDstep), 365.0 / 3);
					double shift = Math.Floor((continuousJD - _JD) / 365 + 0.5);
					JD = _JD + shift * 365;
				}
				
			}

			// Hitting either limit also zeroes the speed.
			if (JD < MinJD || JD > MaxJD)
			{
				JD = MathEx.clamp(JD, MinJD, MaxJD);
				_JDspeed = 0;
			}
			return JD;
		}

		/** requests based on star walk digger, may be moved to subscenes in future **/
		public void SetLimitations(double validTimeInterval, double maxTimeSpeed)
		{
			MinJD = FromJD; // all years travel back
			MaxJD = ToJD; // all years travel forward

			if (validTimeInterval > 0.0) // substract and add that until mainloop will not lage
			{
				double now = NowJD;
				// The 0.0008-day margin (about 69 s) keeps both limits strictly inside the
				// interval.
				MinJD = Math.Max(MinJD, now - validTimeInterval + 0.0008);
				MaxJD = Math.Min(MaxJD, now + validTimeInterval - 0.0008);
			}

			// A maxTimeSpeed of zero or below means no speed limit.
			MaxSpeed = maxTimeSpeed > 0.0 ? maxTimeSpeed : double.PositiveInfinity;
		}

		/** request to create one second by some action **/
		public void SetIntervalLimit(double minJD, double maxJD)
		{
			// This can only narrow the current range; widening needs SetLimitations first.
			MinJD = Math.Max(MinJD, minJD);
			MaxJD = Math.Min(MaxJD, maxJD);
		}
	}
}
