/*
 * Keeps a Julian Date that either follows the real clock or advances at a chosen rate. Update,
 * called once per frame, refreshes the real date, then copies it or steps the simulated date by
 * speed times frame time, clamped to MinJD..MaxJD. Setting a speed leaves real-time mode, and
 * re-entering it resets date and speed.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// 时间管理器.
	/// </summary>
	public class TimeManager
	{
		protected static TimeManager _instance;

		protected double _nowJD;

		protected double _JD;

		public const double FromJD = 1356538.5;

		public const double ToJD = 3912514.5;

		protected bool _nowMode = true;

		protected double _JDspeed = NowSpeed;

		public double MinJD = FromJD;
		public double MaxJD = ToJD;

	    public double MaxSpeed = double.PositiveInfinity;
		
	    public TimeManager()
		{
			_nowJD = TimeUtils.GetNowJD();
			_JD = _nowJD;
		}

		public static TimeManager Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new TimeManager();
				}
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}

		public double NowJD
		{
			get
			{
				return _nowJD;
			}
		}

		public virtual bool NowMode
		{
			get
			{
				return _nowMode;
			}
			set
			{
				if(_nowMode == value)
				{
					return;
				}
				_nowMode = value;
				if(_nowMode)
				{
					_JD = _nowJD = TimeUtils.GetNowJD();
					_JDspeed = NowSpeed;
				}
			}
		}

		public double JD
		{
			get
			{
				return _JD;
			}
			set
			{
				_JD = value;
			}
		}

		public double JDspeed
		{
			get
			{
				return _JDspeed;
			}
			set
			{
                _JDspeed = MathEx.clamp(value, -MaxSpeed, MaxSpeed);
				// Any assignment, even of NowSpeed, turns off real-time following.
				NowMode = false;
			}
		}

		public double JDstep
		{
			get
			{
				return JDspeed * Time.deltaTime;
			}
		}

		/// <summary>
		/// Equals 1/86400, one day per 86400 seconds, so the date keeps pace with real time.
		/// </summary>
		public static double NowSpeed = 1.1574074074074073e-05;

		public virtual double Update()
		{
			_nowJD = TimeUtils.GetNowJD();
			if(NowMode)
			{
				_JD = _nowJD;
			}
			else
			{
				// At speed 1 and deltaTime 0.02, the date gains 0.02 days per frame and stops at
				// the bounds.
				_JD = MathEx.clamp(_JD + _JDspeed * Time.deltaTime, MinJD, MaxJD);
			}
			return _JD;
		}
	}
}
