using System;
using System.Collections.Generic;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {
    /// <summary>
    /// Julian dates of rise, set and peak altitude; 0 means "not found".
    /// </summary>
    public struct Appearance {
        public double rise;
        public double set;
        public double max;

        public Appearance(double rise = 0, double set = 0, double max = 0) {
            this.rise = rise;
            this.set = set;
            this.max = max;
        }
    }

    public static class SkyObjectCalculator {
        /// <summary>
        /// One second expressed in days.
        /// </summary>
        const double sec1jd = 1 / (double)TimeUtils.DAY_SEC;
        /// <summary>
        /// One search step in days (about 29 minutes); the comment below notes that star altitude
        /// changes slowly at this scale.
        /// </summary>
        const double altitudeEps = 0.02; //°

        /// <summary>
        /// Gets the next cross zero time.
        /// </summary>
        /// <returns>The next cross zero time.</returns>
        /// <param name="obj">Object.</param>
        /// <param name="fromJD">From JD.</param>
        /// <param name="toJD">To JD.</param>
        /// <param name="allowOutOfRange">If set to <c>true</c> allow out of range.</param>
        public static double NextCrossZeroTime(this SkyObject obj, INavigator navigator, double fromJD, double toJD,
            bool allowOutOfRange = false) {
            return NextCrossZeroTime(navigator, obj.GetCorrectedAltitude, fromJD, toJD, allowOutOfRange);
        }

        public static double NextCrossZeroTime(INavigator navigator, VisualAltitudeDelegate altitude, double fromJD,
            double toJD, bool allowOutOfRange) {
            
            double crossTime = NextCrossZeroTime(navigator, altitude, fromJD, toJD);

            // проверка, что найденный момент времени находится в данном диапазоне
            return (!allowOutOfRange && (crossTime > Math.Max(fromJD, toJD) || crossTime < Math.Min(fromJD, toJD)))
                ? 0
                : crossTime;
        }

        private static double NextCrossZeroTime(INavigator navigator, VisualAltitudeDelegate altitude, double fromJD,
            double toJD) {
            // The search runs in either direction in time; sign is -1 when toJD precedes fromJD.
            double range = Math.Abs(toJD - fromJD);
            int sign = Math.Sign(toJD - fromJD);

            double step_time = 0;
            //звезды перемещаются на 25° за 1 час. При шаге поиска равном секунде дельта альтитуды для о. Сириус равно 0,0072°
            double fast_time_step = sec1jd;
            double fast_step = altitudeEps;

            // начальные момент времени и значение для поиска
            double fromJdTime = fromJD + sign * step_time;
            double fromJdAlt = altitude(fromJdTime, navigator);

            // вычисление значения со смещением по времени в 1 секунду
            double toJdTime = fromJD + sign * (step_time + fast_time_step);
            double toJdAlt = altitude(toJdTime, navigator);

            // A sign change within the first second counts as a crossing, reported at its
            // midpoint.
            if (Math.Sign(fromJdAlt) != Math.Sign(toJdAlt))
                return fromJD + sign * (step_time + fast_time_step / 2);

            // определеяем направление поиска (к минимуму или максимуму функции)
            int deltaSign = Math.Sign(toJdAlt - fromJdAlt);

            // Altitude is sampled at coarse steps; a crossing hidden between two steps is only
            // caught when the altitude trend reverses, which starts a bisection for the turning
            // point.
            for (double i = step_time + fast_step; i < range + fast_step && step_time < range; i += fast_step) {
                //найденные значения на концах отрезка
                double stepAlt = altitude(fromJD + sign * i, navigator);
                double nextStepAlt = altitude(fromJD + sign * (i + fast_time_step), navigator);

                // найдено требуемое значение
                if (Math.Sign(stepAlt) != Math.Sign(nextStepAlt))
                    return fromJD + sign * (i + fast_time_step / 2);

                // направление захода на поиск
                int deltaSign1 = Math.Sign(nextStepAlt - stepAlt);

                // производная не поменялась, дельта найдена или закончилась область поиска
                if (deltaSign1 == deltaSign && i < range) continue;

                // разделяем отрезок на интервалы в 1 секунду и ищем отрезок с нужным знаком дельты
                double leftTimeLimit = i - fast_step;
                double rightTimeLimit = i;

                // Bisection narrows to a one-second window where the trend matches the new
                // direction, i.e. the local extremum.
                while ((rightTimeLimit - leftTimeLimit) > fast_time_step) {
                    var midTime = (leftTimeLimit + rightTimeLimit) / 2;
                    var leftAltitude = altitude(fromJD + sign * midTime, navigator);
                    var rightAltitude = altitude(fromJD + sign * (midTime + fast_time_step), navigator);

                    // найдено требуемое значение
                    if (Math.Sign(leftAltitude) != Math.Sign(rightAltitude))
                        return fromJD + sign * (midTime + fast_time_step / 2);

                    // поиск значения, когда знак дельты будет равен deltaSign1
                    int sign2 = Math.Sign(rightAltitude - leftAltitude);

                    // если sign2 - sign1 == 0, то нельзя расширить значение left
                    if (sign2 == deltaSign1)
                        rightTimeLimit = midTime;
                    else
                        leftTimeLimit = midTime;
                }

                // Здесь (left - right) <= fast_time_step. Уточняем по минутам
                double leftMinTimeLimit = Math.Min((leftTimeLimit + rightTimeLimit) / 2, range); //левая граница
                double minTimeAlt = altitude(fromJD + sign * leftMinTimeLimit, navigator);

                //в найденной точке уже определенный интервал, или в начале дня
                if (Math.Sign(minTimeAlt) == Math.Sign(fromJdAlt) && Math.Sign(minTimeAlt) == Math.Sign(stepAlt)) {
                    // точку хода считаем уже посчитанным
                    step_time = i;

                    // присваиваем левой границе стартовое значение
                    fromJdAlt = stepAlt;
                    toJdAlt = nextStepAlt;

                    // ищем новое направление
                    deltaSign = Math.Sign(toJdAlt - fromJdAlt);
                } else {
                    double leftTimeLimit2;
                    double rightTimeLimit2;
                    int sign2, sign3;
                    // осуществляем поиск между найденных границ
                    if (Math.Sign(minTimeAlt) != Math.Sign(fromJdAlt)) {
                        leftTimeLimit2 = step_time + fast_time_step;
                        rightTimeLimit2 = leftMinTimeLimit;

                        sign2 = Math.Sign(fromJdAlt);
                        sign3 = Math.Sign(minTimeAlt);
                    } else {
                        leftTimeLimit2 = leftMinTimeLimit;
                        rightTimeLimit2 = i;

                        sign2 = Math.Sign(minTimeAlt);
                        sign3 = Math.Sign(stepAlt);
                    }

                    while ((rightTimeLimit2 - leftTimeLimit2) > fast_time_step) {
                        var midTime = (leftTimeLimit2 + rightTimeLimit2) / 2;
                        var leftAltitude = altitude(fromJD + sign * midTime, navigator);

                        // на левой границе нет знания о вероятном направлении
                        if (Math.Sign(leftAltitude) == sign3)
                            rightTimeLimit2 = midTime;
                        else
                            leftTimeLimit2 = midTime;
                    }

                    return fromJD + sign * ((leftTimeLimit2 + rightTimeLimit2) / 2);
                }
            }

            // 0 means no crossing within the range.
            return 0;
        }

        public static Appearance GetNextAppearance(this SkyObject obj, INavigator navigator, double fromJD,
            double toJD) {
            return GetNextAppearance(navigator, obj.GetCorrectedAltitude, fromJD, toJD);
        }

        /// <summary>
        /// Gets the next appearance.
        /// </summary>
        /// <returns>The next appearance.</returns>
        /// <param name="obj">Object.</param>
        /// <param name="fromJD">From JD.</param>
        /// <param name="toJD">To JD.</param>
        public static Appearance GetNextAppearance(INavigator navigator, VisualAltitudeDelegate altitude, double fromJD, double toJD) {
            var app = new Appearance();
            double crossZero1 = NextCrossZeroTime(navigator, altitude, fromJD, toJD);

            //проверяем на невосходящий обьект
            if (crossZero1 == 0)
                return app;

            const double delta = sec1jd; // погрешность
            double range = Math.Abs(toJD - fromJD);
            int sign = Math.Sign(toJD - fromJD);

            //начальное значение высоты
            int startSign = Math.Sign(altitude(fromJD, navigator));

            // объект восходит ниже горизонта
            if (startSign == 1 && sign == 1) {
                app.set = crossZero1;
                app.rise = NextCrossZeroTime(navigator, altitude, fromJD, fromJD - range);
            } else if (startSign == 1 && sign == -1) {
                app.rise = crossZero1;
                app.set = NextCrossZeroTime(navigator, altitude, fromJD, fromJD + range);
            } else if (startSign == -1 && sign == 1) {
                app.rise = crossZero1;

                // The second search starts one second after the first crossing so it does not find
                // the same crossing again.
                app.set = NextCrossZeroTime(navigator, altitude, crossZero1 + delta, crossZero1 + range);
            } else if (startSign == -1 && sign == -1) {
                app.set = crossZero1;
                app.rise = NextCrossZeroTime(navigator, altitude, crossZero1 - delta, crossZero1 - range);
            }

            // A missing rise or set is replaced by the other time minus or plus the range, so the
            // peak search always has a window.
            double start_jd = app.rise == 0 ? app.set - range : app.rise;
            double end_jd = app.set == 0 ? app.rise + range : app.set;
            app.max = GetCulminationTime(navigator, altitude, start_jd, end_jd);

            return app;
        }

        /// <summary>
        /// Вычисляет ближайший по времени восход объекта.
        /// </summary>
        /// <returns>Appearance cinstructed if appearance is found or empty Appearance otherwise.</returns>
        /// <param name="obj">Obj.</param>
        /// <param name="fromJD">From jd.</param>
        /// <param name="toJD">To jd.</param>
        /// <param name="filter">Filter.</param>
        public static Appearance GetNextAppearance(this SkyObject obj, INavigator navigator, double fromJD, double toJD,
            double filter) {
            return GetNextAppearance(navigator, obj.GetCorrectedAltitude, fromJD, toJD, filter);
        }

        public static Appearance GetNextAppearance(INavigator navigator, VisualAltitudeDelegate altitude, double fromJD, double toJD,
            double filter) {
            int sign = Math.Sign(toJD - fromJD);

            //шаг вычисления - 1 секунда
            const double day_sec = 1/(24d*60d*60d);
            double range = Math.Abs(toJD - fromJD);
            // цикл вычисления восходов и заходов объекта
            double curJD = fromJD;
            // Repeats until an appearance peaks at or above the filter altitude; e.g. with filter
            // 10, an appearance peaking at 8° is skipped and the search resumes one second past
            // its set.
            while (Math.Abs(curJD - fromJD) < range) {
                Appearance app = GetNextAppearance(navigator, altitude, curJD, toJD);

                if (app.max != 0 && altitude(app.max, navigator) >= filter)
                    return app;

                curJD = (sign == 1 ? app.set : app.rise);
                // With no further crossing the loop could not advance, so it stops.
                if (curJD == 0)
                    break;

                // следующий день
                curJD += sign*day_sec;
            }

            return new Appearance();
        }

        public static List<Appearance> GetAppearances(this SkyObject obj, INavigator navigator, int count, double fromJD,
            double toJD, double filter) {
            return GetAppearances(navigator, obj.GetCorrectedAltitude, count, fromJD, toJD, filter);
        }

        public static List<Appearance> GetAppearances(INavigator navigator, VisualAltitudeDelegate altitude, int count, double fromJD,
            double toJD, double filter) {
            var ret = new List<Appearance>();

            if (count <= 0)
                return ret;

            // если объект восходит когда-то позже, то ищем восходы и заходы начиная с этого момента
            double fromJdTime = fromJD;
            const double sec1jd = 1f/(double) TimeUtils.DAY_SEC;
            double rangeTime = toJD - fromJD;

            // расчет восхода на прошедшие сутки
            Appearance app0 = GetNextAppearance(navigator, altitude, fromJD, fromJD - rangeTime, filter);
            if (app0.set != 0) {
                ret.Add(app0);
                fromJdTime = Math.Max(fromJD, app0.set + sec1jd);
            }

            // The test is "<=", so up to count + 1 appearances can be returned.
            while (ret.Count <= count && fromJdTime < toJD) {
                Appearance app = GetNextAppearance(navigator, altitude, fromJdTime, toJD, filter);

                if (app.rise == 0)
                    break;

                ret.Add(app);

                // если заход не был найден, то завершаем цикл вычислений
                if (app.set == 0)
                    break;

                fromJdTime = app.set + sec1jd;
            }

            return ret;
        }

        public static double GetCulminationTime(this SkyObject obj, INavigator navigator, double fromJD, double toJD, int sign = 1) {
            return GetCulminationTime(navigator, obj.GetCorrectedAltitude, fromJD, toJD, sign);
        }

        public static double GetCulminationTime(INavigator navigator, VisualAltitudeDelegate altitude, double fromJD, double toJD, int sign = 1) {
            double leftTimeLimit = fromJD;
            double rightTimeLimit = toJD;
            double maximumTime = (fromJD + toJD) / 2;
            var maxAltitude = double.MinValue;

            // The scan window is at most one day; the steps refine from about 29 minutes down to
            // about 3.4 seconds for a full day.
            double minuteInterval = Math.Min(1, (toJD - fromJD));

            //учитывая, что Луна перелетает с запада на восток 0,5°/минуту при ошибке 0,001° расчет с точностью до 1 секунды не отличается от расчетов высокой точности
            double[] steps = {minuteInterval/50, minuteInterval/400, minuteInterval/3200, minuteInterval/25600};

            for (int i = 0; i < steps.Length; i++) {
                double left = leftTimeLimit;
                double right = rightTimeLimit + steps[i];
                //неточное определение высоты. При tm.length=1800 с шагом вычисления 1 минута получаем ошибку +0,077, 17 секунд:
                //radm(dlat, delev, decl, RA - radend[alt]) -34,817
                //                                          -34,740 разница 1,0833 минут
                //                                          -34,763 разница 0,5833 минут
                for (double jd = left; jd < right; jd += steps[i]) {
                    // The last sample is clamped to the window end so the end point is always
                    // tested.
                    double time = Math.Min(jd, rightTimeLimit);
                    double alt;
                    // sign = -1 turns the search into one for the lowest altitude.
                    if ((alt = altitude(time, navigator)*sign) > maxAltitude) {
                        maxAltitude = alt;
                        maximumTime = jd;
                    }
                }

                if (i >= steps.Length - 1)
                    continue;


                // Each pass narrows the window to one coarse step minus one fine step on each side
                // of the best sample so far.
                double limit = steps[i] - (steps[i + 1]);
                leftTimeLimit = Math.Max(leftTimeLimit, maximumTime - limit);
                rightTimeLimit = Math.Min(rightTimeLimit, maximumTime + limit);
            }

            return maximumTime;
        }

        public static double GetTransitTime(this SkyObject obj, INavigator navigator, double observerLongitude, double fromJD, double toJD) {
            return GetTransitTime(obj, navigator, obj.GetCorrectedAltitude, observerLongitude, fromJD, toJD);
        }

        public static double GetTransitTime(this SkyObject obj, INavigator navigator, VisualAltitudeDelegate altitude, double observerLongitude, double fromJD, double toJD) {
            double minuteInterval = Math.Min(1, (toJD - fromJD));

            //дополнительное уточнение
            var steps = new[] {minuteInterval/50, minuteInterval/400, minuteInterval/3200, minuteInterval/25600};

            double leftHalfDayLimit = fromJD;
            double rightHalfDayLimit = toJD;

            for (int i = 0; i < steps.Length; i++) {
                double step = steps[i];
                double right = rightHalfDayLimit + step;
                double? maxTime = null;
                int? lastSign = null;
                double maxAltitude = double.MinValue;

                for (double jd = leftHalfDayLimit; jd < right; jd += step) {
                    double time = Math.Min(jd, rightHalfDayLimit);
                    // The sign flips when the object's longitude crosses the observer's meridian
                    // or antimeridian; the higher altitude picks the upper transit.
                    int sign = Math.Sign(MathEx.Remainder((obj.GetLongitude(time, navigator) - observerLongitude + 180), 360) - 180);

                    if (lastSign != null && sign != lastSign) {
                        double alt = altitude(time, navigator);
                        if (maxAltitude < alt) {
                            maxAltitude = alt;
                            maxTime = jd;
                        }
                    }
                    lastSign = sign;
                }

                //если на всем отрезке минут минимум нет, полуденное значение середина
                if (maxTime.HasValue) {
                    leftHalfDayLimit = maxTime.Value - step;
                    rightHalfDayLimit = maxTime.Value;
                } else {
                    return 0.0;
                }
            }

            return (leftHalfDayLimit + rightHalfDayLimit)/2;
        }

        public static double GetTodayRiseTime(this SkyObject obj, double JD, INavigator navigator) {
            return GetTodayRiseTime(JD, navigator, obj.GetCorrectedAltitude);
        }

        public static double GetTodayRiseTime(double JD, INavigator navigator, VisualAltitudeDelegate altitude) {
            double dayStart = TimeUtils.StartOfDay(JD);

            Appearance app = GetNextAppearance(navigator, altitude, dayStart, dayStart + 1);

            // A rise that was not found (0) is reported as 0.
            if (Math.Abs(app.rise) < 1e-5)
                return 0;

            if (app.rise >= dayStart)
                return app.rise;

            // If the found rise is before the start of the day, the search is repeated from just
            // after its set.
            app = GetNextAppearance(navigator, altitude, app.set + sec1jd, app.set + 1);
            return app.rise;
        }

        public static double GetTodaySetTime(this SkyObject obj, double JD, INavigator navigator, double riseTime = 0) {
            return GetTodaySetTime(JD, navigator, obj.GetCorrectedAltitude, riseTime);
        }

        public static double GetTodaySetTime(double JD, INavigator navigator, VisualAltitudeDelegate altitude, double riseTime = 0) {
            double dayStart = TimeUtils.StartOfDay(JD);

            Appearance app = GetNextAppearance(navigator, altitude, dayStart, dayStart + 1);
            // The set is taken from the first appearance only if its rise is within today and not
            // earlier than riseTime; a day without rise or set has none (0).
            if (app.set == 0 || app.rise >= riseTime && app.rise >= dayStart)
                return app.set;

            app = GetNextAppearance(navigator, altitude, app.set + sec1jd, app.set + 1);
            return app.set;
        }

        public static double GetMaximalRise(this SkyObject obj, double JD, INavigator navigator) {
            double dayStart = TimeUtils.StartOfDay(JD);
            double culminationTime = GetCulminationTime(obj, navigator, dayStart, dayStart + 1);

            // Unlike the rest of the class this uses GetAltitude rather than GetCorrectedAltitude.
            return obj.GetAltitude(culminationTime, navigator);
        }
    }
}
