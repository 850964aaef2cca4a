using System;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// Launch from a surface point up to orbit, optionally merging into the orbit of 'next' at
	/// mergeJD.
	/// </summary>
	public class LaunchBodyMath: BaseBodyMath
	{
		IBodyMath parent;
		IBodyMath next;
		double launchJD;
		Evrerel.MathLib.Vector3D launchPos;
		Evrerel.MathLib.Vector3D launchAxis;
		double mergeJD;
		double T;

		double dx;
		double angle;

		double dh;
		double h1, h2;

		// Координаты старта в местной системе координат
		Evrerel.MathLib.Vector3D lp;

		// Для кассаты
		Evrerel.MathLib.QuaternionD axisCorr;
		Evrerel.MathLib.QuaternionD posCorr;

		public const double RH = 1.03; // коэффициент для высоты
		public const double RP = 0.06; // коэффициент для финального полета по параболе
		public const double LT = 0.007; // отрезок времени для розгона и торможения
		/// <summary>
		/// 104.7198 rad/day equals 2π/0.06 day, one revolution in 0.06 day.
		/// </summary>
		public const double RAS = 104.71975511965978; // условная орбитальная скорость

		public LaunchBodyMath(IBodyMath parent, IBodyMath next, double launchJD, double mergeJD, Evrerel.MathLib.Vector3D launchLonLatAlt, double launchInclination = 0.0)
		{
			var localRot = SetLaunchPH(parent, launchJD, launchLonLatAlt);

			// Корректируем ось
			var l = localRot * Evrerel.MathLib.Vector3D.up;

			// Inclinations beyond 90 degrees are retrograde, so the reference direction is
			// reversed.
			if (Math.Abs(launchInclination) > 90.0)
				l = -l;

			// A launch site cannot reach an inclination lower than its own latitude; in that case
			// the plane through the local north is used instead.
			if (Math.Abs(Math.Sin(Evrerel.MathLib.MathEx.Deg2Rad * launchInclination)) <= Math.Abs(Math.Sin(Evrerel.MathLib.MathEx.Deg2Rad * launchLonLatAlt.y)))
				launchAxis = -(l - lp * Evrerel.MathLib.Vector3D.Dot(l, lp)).normalized;
			else
			{
				// b - сдвиг долготы вызванный наклонением, нормаль тоже сдвинута на него
				double alpha = (Evrerel.MathLib.MathEx.Deg2Rad * launchInclination);
				double beta = (Evrerel.MathLib.MathEx.Deg2Rad * launchLonLatAlt.y);
				// Needs |sin(lat)| ≤ |sin(incl)|, which the branch above guarantees; otherwise
				// Acos returns NaN.
				double b = Math.Acos(Math.Sin(beta) / Math.Sin(alpha));
				var c = (Math.Cos(b) * Math.Cos(Evrerel.MathLib.MathEx.Deg2Rad * launchInclination));
				double gamma = Math.PI / 2.0 - Math.Atan2(c, Math.Sin(b));
				Evrerel.MathLib.Vector3D p = Evrerel.MathLib.MathEx.LonLatDegToDecart(launchLonLatAlt.x + gamma * Evrerel.MathLib.MathEx.Rad2Deg, launchInclination);
				p = localRot * p; // Хвост ориентирован на местный север

				launchAxis = -(l - p * Evrerel.MathLib.Vector3D.Dot(l, p)).normalized;
			}

			FinishInit(parent, next, launchJD, mergeJD);
		}

		// Расчет по положению и высоте, финишная точка задает кассату
		public LaunchBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double launchJD, double mergeJD)
		{
			// Start point taken from the current position of 'from' instead of a surface point.
			launchPos = from.Cache.GetRealPositionFromCache(launchJD) - parent.Cache.GetRealPositionFromCache(launchJD);
			h1 = launchPos.magnitude;
			lp = launchPos / h1;

			// В принципе не важно - отложим это решение
			launchAxis = Evrerel.MathLib.Vector3D.zero;

			FinishInit(parent, next, launchJD, mergeJD);
		}

		public LaunchBodyMath(IBodyMath parent, Evrerel.MathLib.Vector3D launchLonLatAlt, Evrerel.MathLib.Vector3D toDir, Evrerel.MathLib.Vector3D up, double launchJD, double mergeJD)
		{
			SetLaunchPH(parent, launchJD, launchLonLatAlt);

			// Called before the axis is set because FinishInit sets T, and the angle below needs
			// T.
			FinishInit(parent, null, launchJD, mergeJD);

			launchAxis = Evrerel.MathLib.Vector3D.Cross(toDir, lp).normalized;

			// Проверяем кручение, если направление разворота не совпадает с суточным, переворачиваем ось
			if (Evrerel.MathLib.Vector3D.Dot(Evrerel.MathLib.Vector3D.Cross(lp, up), launchAxis) < 0.0)
				launchAxis *= -1.0;

			// Компенсируем кручение в соотвествии с нужным направлением
			var p0 = Evrerel.MathLib.Vector3D.Cross(toDir, launchAxis).normalized;
			angle = GetAngle(lp, p0, launchAxis, RAS, T);
			// Constant rate that covers the full angle exactly in T.
			dx = angle / T;
		}

		private Evrerel.MathLib.QuaternionD SetLaunchPH(IBodyMath parent, double launchJD, Evrerel.MathLib.Vector3D launchLonLatAlt)
		{
			// Позиция 
			var l = Evrerel.MathLib.MathEx.LonLatDegToDecart(launchLonLatAlt.x, launchLonLatAlt.y);
			var localRot = LocalRotation(parent, launchJD);
			lp = localRot * l;

			h1 = launchLonLatAlt.z;
			launchPos = lp * h1;
			return localRot;
		}

		void FinishInit(IBodyMath parent, IBodyMath next, double launchJD, double mergeJD)
		{
			this.parent = parent;
			this.next = next;
			this.launchJD = launchJD;
			this.mergeJD = mergeJD;
			T = mergeJD - launchJD;

			// Коррекция на скорость спутника (при кручении) нужна только если есть цель
			axisCorr = Evrerel.MathLib.QuaternionD.identity;
			posCorr = Evrerel.MathLib.QuaternionD.identity;

			// В финальную точку
			if (next == null)
			{
				dx = RAS;
				angle = T * dx;

				dh = 0.0;
				// Without a target the rocket just climbs 3% above its start height.
				h2 = RH * h1;
			}
			else
			{
				// Для состыковки равны значения высоты, скорости изменения высоты, ротации и скорости ротации
				var p2 = next.Cache.GetRealPositionFromCache(mergeJD) - parent.Cache.GetRealPositionFromCache(mergeJD);
				h2 = p2.magnitude;

				// Forward difference at mergeJD gives the target's height rate and angular speed
				// for a smooth join.
				var delta = 0.0001;
				var p20 = next.Cache.GetRealPositionFromCache(mergeJD + delta) - parent.Cache.GetRealPositionFromCache(mergeJD + delta);

				dh = (p20.magnitude - h2) / delta;
				dx = Evrerel.MathLib.Vector3D.Angle(p2, p20) / delta;

				Evrerel.MathLib.Vector3D endAxis = Evrerel.MathLib.Vector3D.Cross(p2, p20).normalized;

				// ось точки запуска лежит на пересечении плоскости запуска с плоскостью объединения орбит
				if (launchAxis == Evrerel.MathLib.Vector3D.zero)
				{
					// Projects the target orbit normal onto the plane perpendicular to the start
					// point, so the launch plane contains the start point.
					launchAxis = (endAxis - lp * Evrerel.MathLib.Vector3D.Dot(endAxis, lp)).normalized;
					if (Evrerel.MathLib.Vector3D.Dot(endAxis, launchAxis) < 0.0)
						launchAxis = -launchAxis;
				}

				axisCorr = Evrerel.MathLib.QuaternionD.FromToRotation(launchAxis, endAxis);
				var p0 = axisCorr * lp;

				var p2n = p2 / h2;
				// Uses the mean of the target speed and RAS to choose how many whole turns to add.
				angle = GetAngle(p0, p2n, endAxis, (dx + RAS) / 2.0, T);

				// Коррекция на постепенную сходимость позиций
				var p0r = Evrerel.MathLib.QuaternionD.AngleAxis(angle, endAxis) * p0;
				posCorr = Evrerel.MathLib.QuaternionD.FromToRotation(p0r, p2n);
			}

			// angle must be nonzero; a zero angle makes the period infinite.
			orbitPeriod = 2.0 * Math.PI * T / angle;
			orbitSize = h2;
			curvature = 1000.0;

			// Действительно для ракеты
			minValidDate = launchJD;
		}

		// Сделать точку взлета ракеты в новом месте, ракета летит дальше в ту же сторону и прибивает к цели по прямой
		public void SetAxisCorrection(IBodyMath target)
		{
			var ep0 = target.Cache.GetRealPositionFromCache(launchJD) - parent.Cache.GetRealPositionFromCache(launchJD);
			// Проход половины орбиты цели
			var deltaJD = target.OrbitPeriod(launchJD) / 1000.0;
			var ep10 = target.Cache.GetRealPositionFromCache(launchJD + deltaJD) - parent.Cache.GetRealPositionFromCache(launchJD + deltaJD);

			Evrerel.MathLib.Vector3D endAxis = Evrerel.MathLib.Vector3D.Cross(ep0, ep10).normalized;

			// Keeps the corrected axis on the same hemisphere as the launch axis so the turn
			// direction does not reverse.
			if (Evrerel.MathLib.Vector3D.Dot(endAxis, launchAxis) < 0.0)
				endAxis = -endAxis;

			axisCorr = Evrerel.MathLib.QuaternionD.FromToRotation(launchAxis, endAxis);
			posCorr = Evrerel.MathLib.QuaternionD.identity;
		}

		/// <summary>
		/// Angle from p1 to p2 turning about axis, in 0..2π, with whole turns added to come near
		/// T*dx.
		/// </summary>
		public static double GetAngle(Evrerel.MathLib.Vector3D p1, Evrerel.MathLib.Vector3D p2, Evrerel.MathLib.Vector3D axis, double dx, double T)
		{
			// Используем 360 - Угол, если ось противоположна
			var q = Evrerel.MathLib.Vector3D.Angle(p1, p2);
			if (Evrerel.MathLib.Vector3D.Dot(axis, Evrerel.MathLib.Vector3D.Cross(p1, p2)) < 0.0)
				q = 2.0 * Math.PI - q;

			// Не менее полуорбиты
			var o = T * dx;
			// Adds whole revolutions, rounded to nearest. Example: q = 1, o = 20: (19/6.283)+0.5 ≈
			// 3.52 → 3 turns, q ≈ 19.85.
			q += 2.0 * Math.PI * (int)(Math.Max(0.0, o - q) / (2.0 * Math.PI) + 0.5);

			return q;
		}

		public override Evrerel.MathLib.Vector3D GetPosition(double jd)
		{
			// Если на старте не летим
			if (jd <= launchJD)
				return launchPos;

			// Если в конце не летим просто еще одну орбиту спутника
			if (jd >= mergeJD && next != null)
				return next.Cache.GetRealPositionFromCache(jd) - parent.Cache.GetRealPositionFromCache(jd);

			// Считаем полет
			var t = jd - launchJD;
			// Высота - синусоида
			var h = Height(h1, h2, dx, dh, T, t);
			// Угол - углы ускорения и торможения
			var tAngle = Angle(angle, dx, T, t);

			// Корректировки соосности и плоскости
			var c = (Math.Cos(Math.PI * (-1.0 + Evrerel.MathLib.MathEx.clamp01(t / T))) * 0.5 + 0.5);
			Evrerel.MathLib.QuaternionD q = Evrerel.MathLib.QuaternionD.Slerp(Evrerel.MathLib.QuaternionD.identity, axisCorr, c);
			Evrerel.MathLib.Vector3D p = q * lp;
			Evrerel.MathLib.Vector3D axis = q * launchAxis;

			// Поворачиваем вокруг оси
			var lpr = Evrerel.MathLib.QuaternionD.AngleAxis(tAngle, axis) * p;
			lpr = Evrerel.MathLib.QuaternionD.Slerp(Evrerel.MathLib.QuaternionD.identity, posCorr, c) * lpr;

			return lpr * h;
		}

		// Синусоида высоты
		public static double Height(double h1, double h2, double dx, double dh, double T, double t)
		{
			// После орбиты
			if (t > T)
				return h2 + (t - T) * dh;

			// Есть постоянная высота и если вверх, то не больше высоты резонансной орбиты
			var ct = Evrerel.MathLib.MathEx.clamp(T / 2.0, LaunchBodyMath.LT, 0.035);
			var h3 = T - ct;
			if (dh > 0.0)
			{
				// Если высота вверх, то не выше 2*h2-h1 и не выше h1*rh
				var m = Math.Max((h2 - h1) / 2.0, h2 - h1 * RH); // Соблюдаем минимум переворота, чтобы не улететь за орбиту b резонансную
				// For a climbing target the parabola is shortened so its bend stays within m.
				h3 = Math.Min(h3, 2.0 * m / dh);
			}

			// Сдвиг от линейного
			double d = dh * h3 / 2.0;

			// Остаток при линейной модели
			double q2 = h2 - d - h1;

			// Время разгона и торможения
			var ct0 = Math.Min(ct, T - h3);

			// Синусоида
			if (t < ct0)
				return h1 + q2 * Math.Sin(t / ct0 * Math.PI / 2.0);

			// Если плоский участок
			if (t < T - h3)
				return h1 + q2;

			// Парабола к финальной высоте
			double q = dh / (2.0 * h3);
			double t2 = t - (T - h3);
			// At t = T, t2 = h3 and the value equals h2 with slope dh.
			return h1 + q2 + q * t2 * t2;
		}

		// Сдвиг фазы орбиты
		public static double Angle(double angle, double dx, double T, double t)
		{
			if (t > T)
				return angle + (t - T) * dx;

			// Spline from 0 to angle with start rate 0 and end rate dx.
			return Evrerel.MathLib.MathEx.Spline(0.0, angle, 0.0, dx, T, t);
		}

		public static Evrerel.MathLib.QuaternionD LocalRotation(IBodyMath body, double jd)
		{
			Evrerel.MathLib.QuaternionD e = body.GetEquatorOrientation(jd);
			Evrerel.MathLib.QuaternionD s = body.GetSpin(jd);
			// Inverse of spin times equator orientation, converted to the left-handed frame.
			return Evrerel.MathLib.QuaternionD.Rh2Lh2(Evrerel.MathLib.QuaternionD.Conjugate(s * e));
		}
	}
}
