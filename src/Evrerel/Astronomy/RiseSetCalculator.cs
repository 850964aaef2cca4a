/*
 * Finds rise, set, highest-altitude and transit times of a body by numerically scanning
 * caller-supplied functions of Julian Date. Each search first scans a time window on a grid and
 * narrows the window around the first hit. It then repeats with grids 8 times finer, from day/50
 * down to day/25600, so for a one-day window the answer lies within about 3.4 seconds. Rise and
 * set searches look for a sign change of altitude plus a correction angle, and fall back to the
 * extremum search when the grid misses a brief excursion. Searches return 0 when nothing is found,
 * and callers treat that 0 as not found.
 */
namespace Evrerel.Astronomy
{
    using System;

    public static class RiseSetCalculator
    {
        /// <summary>
        /// Evaluated at every grid point; for rise and set only the sign of its result plus
        /// correctionAngle matters, while the extremum search uses its size.
        /// </summary>
        public delegate double AltitudeAngleHandler(double JD);
        /// <summary>
        /// Used only by TransitTime, where its difference from observerLongitude is tested for a
        /// change of sign; it is in degrees, as the 180 and 360 constants there require.
        /// </summary>
        public delegate double ObjectLongitudeHandle(double JD);

        public static double RiseTime(double fromJD, double toJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            double JD = CrossZeroTime(1, fromJD, toJD, altitudeAngle, correctionAngle);
            return JD;
        }

        /// <summary>
        /// Searches the one day after fromJD, while RiseDayTime first moves fromJD to
        /// TimeUtils.StartOfDay(fromJD).
        /// </summary>
        public static double RiseTime(double fromJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            double JD = RiseTime(fromJD, fromJD + 1.0, altitudeAngle, correctionAngle);
            return JD;
        }

        public static double RiseDayTime(double fromJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            fromJD = TimeUtils.StartOfDay(fromJD);
            double JD = RiseTime(fromJD, fromJD + 1.0, altitudeAngle, correctionAngle);
            return JD;
        }

        public static double SetTime(double fromJD, double toJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            double JD = CrossZeroTime(-1, fromJD, toJD, altitudeAngle, correctionAngle);
            return JD;
        }

        public static double SetTime(double fromJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            double JD = SetTime(fromJD, fromJD + 1.0, altitudeAngle, correctionAngle);
            return JD;
        }

        public static double SetDayTime(double fromJD, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            fromJD = TimeUtils.StartOfDay(fromJD);
            double JD = SetTime(fromJD, fromJD + 1.0, altitudeAngle, correctionAngle);
            return JD;
        }

        /// <summary>
        /// Returns the first set after the rise, so a set that comes before the rise in the window
        /// is skipped. Passing riseTime 0 makes it search for the rise itself. With no rise in the
        /// window it returns the first set anywhere in it. With no set after the rise it retries
        /// from fromJD, which may still return 0.
        /// </summary>
        public static double SetAfterRiseTime(double fromJD, double toJD, double riseTime, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            if (riseTime == 0)
            {
                riseTime = CrossZeroTime(1, fromJD, toJD, altitudeAngle, correctionAngle);
            }
            if (riseTime == 0)
            {
                return CrossZeroTime(-1, fromJD, toJD, altitudeAngle, correctionAngle);
            }
            double det = CrossZeroTime(-1, riseTime, toJD, altitudeAngle, correctionAngle);
            if (det == 0)
            {
                return CrossZeroTime(-1, fromJD, toJD, altitudeAngle, correctionAngle);
            }
            return det;
        }

        public static double SetAfterRiseTime(double fromJD, double riseTime, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            return SetAfterRiseTime(fromJD, fromJD + 1, riseTime, altitudeAngle, correctionAngle);
        }

        public static double SetAfterRiseDayTime(double fromJD, double riseTime, AltitudeAngleHandler altitudeAngle, double correctionAngle = 0)
        {
            fromJD = TimeUtils.StartOfDay(fromJD);
            return SetAfterRiseTime(fromJD, fromJD + 1, riseTime, altitudeAngle, correctionAngle);
        }

        /// <summary>
        /// A sign of 1 seeks a change of altitude plus correctionAngle from non-positive to
        /// positive, and -1 from non-negative to negative. toJD must exceed fromJD so that every
        /// step is positive; windows longer than a day keep the one-day grid starting at 0.02 days.
        /// </summary>
        private static double CrossZeroTime(int sign, double fromJD, double toJD, AltitudeAngleHandler altitudeAngle, double correctionAngle)
        {
            double a = fromJD;
            double b = toJD;
            double day = Math.Min(1.0, toJD - fromJD);
            // Each step is 8 times the next, so a bracket one step wide is covered by 8 steps at
            // the next level: for a one-day window 0.02, 0.0025, 0.0003125 and about 0.000039
            // days.
            double[] steps = new double[] { day / 50.0, day / 400.0, day / 3200.0, day / 25600.0 };
            foreach (double step in steps)
            {
                // Scanning runs one step past b, with evaluation clamped to b, so the window end
                // is always sampled even when its width is not a multiple of step.
                double tt = b + step;
                int? oldSign = new int?();
                double JD = a;
                while (JD < tt)
                {
                    double tmp = Math.Min(JD, b);
                    int s = Math.Sign(altitudeAngle(tmp) + correctionAngle);
                    // oldSign is null on the first sample, so a window that already starts on the
                    // sought side does not count as a crossing.
                    if (((oldSign != null) && (oldSign.Value != sign)) && (s == sign))
                    {
                        // The crossing lies between the previous sample and this one, and that
                        // interval becomes the window for the next, finer pass.
                        a = JD - step;
                        b = JD;
                        break;
                    }
                    oldSign = s;
                    JD += step;
                }
                // Reached only when the scan ran out without a crossing, because a break leaves JD
                // below tt.
                if (JD >= tt)
                {
                    // A short excursion can fall between samples, so the extremum in the sought
                    // direction is found instead: the maximum for a rise, the minimum for a set.
                    // correctionAngle is left out because a constant shift does not move the
                    // extremum. If the start is on the other side and the extremum on the sought
                    // side, a crossing precedes the extremum and the window shrinks to the step
                    // ending there. Otherwise 0 signals no event.
                    double minTime = MaximalRiseTime(sign, a, b, altitudeAngle);
                    if ((Math.Sign(altitudeAngle(a) + correctionAngle) != sign) && (Math.Sign(altitudeAngle(minTime) + correctionAngle) == sign))
                    {
                        a = Math.Max(minTime - step, a);
                        b = Math.Min(minTime, b);
                    }
                    else
                    {
                        return 0.0;
                    }
                }
            }
            // After the finest pass a and b are at most day/25600 apart, so for a one-day window
            // the midpoint is within about 1.7 seconds of the crossing.
            return ((a + b) / 2.0);
        }

        public static double MaximalRiseTime(double fromJD, double toJD, AltitudeAngleHandler altitudeAngle)
        {
            return MaximalRiseTime(1, fromJD, toJD, altitudeAngle);
        }

        public static double MaximalRiseTime(double fromJD, AltitudeAngleHandler altitudeAngle)
        {
            return MaximalRiseTime(fromJD, fromJD + 1, altitudeAngle);
        }

        public static double MaximalRiseDayTime(double fromJD, AltitudeAngleHandler altitudeAngle)
        {
            fromJD = TimeUtils.StartOfDay(fromJD);
            return MaximalRiseTime(fromJD, altitudeAngle);
        }

        /// <summary>
        /// Grid search for the time where altitude times sign is largest, so a sign of -1 finds the
        /// lowest point. max and maxTime carry over between passes, so a finer pass replaces the
        /// best time only when it finds a higher value.
        /// </summary>
        private static double MaximalRiseTime(int sign, double fromJD, double toJD, AltitudeAngleHandler altitudeAngle)
        {
            double a = fromJD;
            double b = toJD;
            double day = Math.Min(1.0, toJD - fromJD);
            double[] steps = new double[] { day / 50.0, day / 400.0, day / 3200.0, day / 25600.0 };
            double max = -1.7976931348623157E+308;
            double maxTime = ((a + b) / 2.0);
            for (int k = 0; k < steps.Length; k++)
            {
                double step = steps[k];
                double tt = b + step;
                double JD = a;
                while (JD < tt)
                {
                    double tmp = Math.Min(JD, b);
                    double d2 = altitudeAngle(tmp) * sign;
                    if (max < d2)
                    {
                        max = d2;
                        maxTime = JD;
                    }
                    JD += step;
                }
                if (k < (steps.Length - 1))
                {
                    // Narrows the window to maxTime plus or minus the current step less the next
                    // one, clipped to the previous window; after the first pass of a one-day
                    // window that is ±0.0175 days.
                    double extraStep = step - steps[k + 1];
                    a = Math.Max(a, maxTime - extraStep);
                    b = Math.Min(b, maxTime + extraStep);
                }
            }
            return maxTime;
        }

        public static double MaximalRiseAngle(double fromJD, double toJD, AltitudeAngleHandler altitudeAngle)
        {
            double time = MaximalRiseTime(1, fromJD, toJD, altitudeAngle);
            return altitudeAngle(time);
        }

        public static double MaximalRiseAngle(double fromJD, AltitudeAngleHandler altitudeAngle)
        {
            return MaximalRiseAngle(fromJD, fromJD + 1.0, altitudeAngle);
        }

        public static double MaximalRiseDayAngle(double fromJD, AltitudeAngleHandler altitudeAngle)
        {
            fromJD = TimeUtils.StartOfDay(fromJD);
            return MaximalRiseAngle(fromJD, altitudeAngle);
        }

        /// <summary>
        /// Refines on the same coarse-to-fine grid as the other searches, but has no extremum
        /// fallback, so a pass that sees no sign flip returns 0.
        /// </summary>
        public static double TransitTime(double fromJD, double toJD, double observerLongitude, AltitudeAngleHandler altitudeAngle, ObjectLongitudeHandle objectLongitude)
        {
            double day = Math.Min(1.0, toJD - fromJD);
            double[] steps = new double[] { day / 50.0, day / 400.0, day / 3200.0, day / 25600.0 };
            double f = fromJD;
            double t = toJD;
            foreach (double step in steps)
            {
                double tt = t + step;
                double JD = f;
                double max = -1.7976931348623157E+308;
                double? maxTime = new double?();
                int? oldSign = new int?();
                while (JD < tt)
                {
                    double tmp = Math.Min(JD, t);
                    // The difference is shifted by 180, reduced modulo 360 through
                    // MathEx.Remainder and shifted back. Its sign therefore also flips where the
                    // difference jumps across ±180, so among all flips the one with the highest
                    // altitude is kept.
                    int s = Math.Sign(((MathLib.MathEx.Remainder((objectLongitude(tmp) - observerLongitude) + 180.0, 360.0) - 180.0)));
                    if ((oldSign != null) && (s != oldSign.Value))
                    {
                        double val = altitudeAngle(tmp);
                        if (max < val)
                        {
                            max = val;
                            maxTime = new double?(JD);
                        }
                    }
                    oldSign = s;
                    JD += step;
                }
                if (maxTime != null)
                {
                    // The chosen flip lies in the step before maxTime, and that step becomes the
                    // window for the next pass.
                    f = maxTime.Value - step;
                    t = maxTime.Value;
                }
                else
                {
                    return 0.0;
                }
            }
            return ((f + t) / 2.0);
        }
    }
}
