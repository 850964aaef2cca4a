/*
 * Holds a lazily created single TimeLogger and a nested StopwatchInfo that adds stopwatch time
 * across Start/Stop pairs. Once a window of frames has passed, Stop hands the StopwatchInfo to a
 * completion callback and then restarts the window.
 */
using System.Diagnostics;
using UnityEngine;

namespace Evrerel
{
	public class TimeLogger
	{
		private TimeLogger ()
		{
		}

		public static TimeLogger Instance {
			get {
				if (_instance == null) {
					_instance = new TimeLogger ();
				}
				return _instance;
			}
		}

		public void Start (string tag, long maxCallCount = 300)
		{
		}

		public void Stop (string tag)
		{
		}

		static TimeLogger _instance = null;

		private class StopwatchInfo
		{
			public Stopwatch stopwatch;
			public long maxCallCount;
			public long startFrame;

			public StopwatchInfo (long maxCallCount)
			{
				this.maxCallCount = maxCallCount;
				stopwatch = new Stopwatch ();
				startFrame = Time.frameCount;
			}

			public void Start ()
			{
				// A second Start while running is ignored, so elapsed time keeps adding up across
				// pairs until Reset.
				if (stopwatch.IsRunning) {
					return;
				}
				stopwatch.Start ();
			}

			public void Stop ()
			{
				Stop (null);
			}

			public void Stop (System.Action<StopwatchInfo> completion)
			{
				stopwatch.Stop ();
				if (IsComplete) {
					if (completion != null) {
						completion (this);
					}
					Reset ();
				}
			}

			bool IsComplete {
				get {
					// Counts frames, not calls: with maxCallCount 300 and startFrame 100, this is
					// true from frame 399 on.
					return Time.frameCount - startFrame >= maxCallCount - 1;
				}
			}

			void Reset ()
			{
				// Clears the elapsed time and restarts the frame window from the current frame.
				stopwatch.Reset ();
				startFrame = Time.frameCount;
			}
		}
	}
}
