using System;

namespace Evrerel.Astronomy
{
	// Объединяющий орбиты эллипс

	public class MergeEllipseBodyMath : BaseBodyMath
	{
		IBodyMath parent;
		IBodyMath from;
		IBodyMath next;

		double startJD;
		double finishJD;

		// Углы
		double angle;
		double angle0;

		// Угловые скорости в начале и конуе
		double angleSpeed1;
		double angleSpeed2;

		// Высоты
		double h1;
		double h2;

		// Радиальные скорости
		double dh1;
		double dh2;

		// Эллипс с парметрами E, A и F
		double E;
		double A;
		double Fi;
		double Fi0;

		// Центральная ось
		Evrerel.MathLib.Vector3D p1;
		Evrerel.MathLib.Vector3D p2;

		// Нормальные к орбите от которой уходим и орбите к которой приходим
		Evrerel.MathLib.Vector3D n1;
		Evrerel.MathLib.Vector3D n2;

		// Компенсация осей
		Evrerel.MathLib.QuaternionD axisCorr;

		public MergeEllipseBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double startJD, double finishJD)
		{
			this.parent = parent;
			this.from = from;
			this.next = next;
			this.startJD = startJD;
			this.finishJD = finishJD;

			// An infinite validity range does not limit the sampling step.
			double tfrom = (double.IsInfinity(from.MaxValidDate) || double.IsInfinity(from.MinValidDate)) ? double.PositiveInfinity : (from.MaxValidDate - from.MinValidDate);
			double tnext = (double.IsInfinity(next.MaxValidDate) || double.IsInfinity(next.MinValidDate)) ? double.PositiveInfinity : (next.MaxValidDate - next.MinValidDate);
			var p0eT = from.OrbitPeriod(startJD);
			var p1eT = next.OrbitPeriod(finishJD);
			// The step is a ten-thousandth of the shorter of period and validity span, so both
			// samples stay on the same segment.
			var delta0 = Math.Min(p0eT, tfrom) / 10000.0;
			var delta1 = Math.Min(p1eT, tnext) / 10000.0;
			p1 = from.Cache.GetRealPositionFromCache(startJD) - parent.Cache.GetRealPositionFromCache(startJD);
			var p0 = from.Cache.GetRealPositionFromCache(startJD - delta0) - parent.Cache.GetRealPositionFromCache(startJD - delta0);
			p2 = next.Cache.GetRealPositionFromCache(finishJD) - parent.Cache.GetRealPositionFromCache(finishJD);
			var p21 = next.Cache.GetRealPositionFromCache(finishJD + delta1) - parent.Cache.GetRealPositionFromCache(finishJD + delta1);

			h1 = p1.magnitude;
			h2 = p2.magnitude;
			var h01 = p0.magnitude;
			var h21 = p21.magnitude;

			p1 /= h1;
			p2 /= h2;

			dh1 = (h1 - h01) / delta0;
			dh2 = (h21 - h2) / delta1;
			angleSpeed1 = Evrerel.MathLib.Vector3D.Angle(p0, p1) / delta0;
			angleSpeed2 = Evrerel.MathLib.Vector3D.Angle(p2, p21) / delta1;
			n1 = Evrerel.MathLib.Vector3D.Cross(p0, p1).normalized;
			n2 = Evrerel.MathLib.Vector3D.Cross(p2, p21).normalized;
			axisCorr = Evrerel.MathLib.QuaternionD.FromToRotation(n1, n2);

			var p1n = axisCorr * p1;
			double angle2 = Evrerel.MathLib.Vector3D.Angle(p1n, p2);
			if (Evrerel.MathLib.Vector3D.Dot(n2, Evrerel.MathLib.Vector3D.Cross(p1n, p2)) < 0.0)
				angle2 = 2.0 * Math.PI - angle2;

			// Добавляем полные обороты с учетом средней скорости, переходы всегда должны совершаться быстрее период новой орбиты
			int numOfCycles = (int)((finishJD - startJD) * (angleSpeed1 / 2.0 + angleSpeed2 / 2.0) / (2.0 * Math.PI) + 0.5);
			angle = angle2 + numOfCycles * 2.0 * Math.PI;

			// Коррекция для тенденции к орбите, если вытянутой (эллиптической присоединяемой орбиты)
			var sat = next as SatelliteBodyMath;
			if (sat != null && sat.Eccentricity > 0.01)
			{
				// Корректируем данные орбиты, если минимальное и максимальное расстояния не согласуются с положением
				var e = sat.Eccentricity;
				var s = next.OrbitSize(finishJD); // Большая полуось
				// cos of true anomaly from r = a(1−e²)/(1+e cos ν); |t| > 1 means the element set
				// and the actual distance disagree.
				var t = (s * (1.0 - e * e) / h2 - 1.0) / e;

				// Большая полуось - по истинному положению
				if (Math.Abs(t) > 1.0)
				{
					var terraSat = next.GetPosition(finishJD + p1eT / 2.0);
					// Re-derived with the half-period position as the opposite apse.
					t = (2.0 / (h2 / terraSat.magnitude + 1.0) - 1.0) / e;
					s = h2 * (1.0 + e * t) / (1.0 - e * e);
				}

				if (Math.Abs(t) <= 1.0)
				{
					// Параметры эллипса
					E = e; // Эксцентришитет
					A = s; // Большая полуось
					Fi = Math.Acos(t); // Положение начальной точки
					// Falling height means the point is moving toward periapsis, so the anomaly is
					// negative.
					if (h21 < h2)
						Fi = -Fi;

					double x = h2 * Math.Cos(Fi);
					double y = h2 * Math.Sin(Fi); // Расчет для пересчета эксцентрического анамалия по истинной аномалии

					x += E * A;
					// Converts true anomaly to the eccentric anomaly Fi0 using the ellipse centre.
					y /= Math.Sqrt(1.0 - E * E);

					Fi0 = Math.Atan2(y, x);

					// Угловая скорость должна быть такой, чтобы полный оборот орбиты завершался за период орбиты
					angleSpeed2 = 2.0 * Math.PI / p1eT;

					// Число полных оборотов
					numOfCycles = (int)((finishJD - startJD) * (angleSpeed1 / 2.0 + angleSpeed2 / 2.0) / (2.0 * Math.PI) + 0.5);
					angle = angle2 + numOfCycles * 2.0 * Math.PI;

					double a0 = angle2 + Fi0 - Fi;
					angle0 = a0 + numOfCycles * 2.0 * Math.PI;
				}
			}

			orbitPeriod = p1eT;
			orbitSize = next.OrbitSize(finishJD);

			// Начало действительности - от старта миссии=положения заведомо не ниже финального
			maxValidDate = finishJD;
			minValidDate = startJD;
		}

		// Позиция между орбитами
		public override Evrerel.MathLib.Vector3D GetPosition(double jd)
		{
			var pp = parent.Cache.GetRealPositionFromCache(jd);

			// За пределами
			if (jd < startJD)
				return from.Cache.GetRealPositionFromCache(jd) - pp;
			if (jd >= finishJD)
				return next.Cache.GetRealPositionFromCache(jd) - pp;

			var deltaJD = finishJD - startJD;

			// Углы
			double t = jd - startJD;

			var tAngle = Evrerel.MathLib.MathEx.Spline(0.0, angle, angleSpeed1, angleSpeed2, deltaJD, t);

			// Высота
			double h;

			// По параметрам расчетный эллипс
			if (E == 0.0)
			{
				double minH = Math.Min(h1, h2);
				double maxH = Math.Max(h1, h2);
				// Clamp keeps a spline overshoot at most half the height difference above the
				// higher end.
				h = Evrerel.MathLib.MathEx.clamp(Evrerel.MathLib.MathEx.Spline(h1, h2, dh1, dh2, deltaJD, t), minH, maxH + (maxH - minH) * 0.5);
			}
			else
			{
				// Корректируем под полуорбиту
				var t2 = deltaJD * tAngle / angle;

				// В начале эллипс почти круглый
				double A2 = A;
				double E2 = E;
				// Over the first A/h1 days (capped to the transfer time) the ellipse grows from a
				// circle of radius h1.
				double rtime = Math.Min(A / h1, deltaJD);
				if (t2 < rtime)
				{
					A2 = A * t2 / rtime + h1 * (1.0 - t2 / rtime);
					E2 = E * t2 / rtime;
				}

				double Fi2 = Fi0 - angle0 * (1.0 - (t2 / deltaJD));

				double x = A2 * Math.Cos(Fi2);
				double y = A2 * Math.Sin(Fi2);

				x -= A2 * E2;
				y *= Math.Sqrt(1.0 - E2 * E2);

				double FiR = Math.Atan2(y, x);

				h = A2 * (1.0 - E2 * E2) / (1.0 + E2 * Math.Cos(FiR));
				// Replaces the spline angle by the ellipse's true anomaly offset so height and
				// angle agree.
				tAngle = angle + FiR - Fi;
			}

			// Коррекция на постепенную сходимость осей
			double c = Math.Cos(Math.PI * (1.0 - t / deltaJD)) * 0.5 + 0.5;
			Evrerel.MathLib.QuaternionD q = Evrerel.MathLib.QuaternionD.Slerp(Evrerel.MathLib.QuaternionD.identity, axisCorr, c);
			Evrerel.MathLib.Vector3D n = q * n1;
			Evrerel.MathLib.Vector3D p = q * p1;

			// Поворачиваем вокруг оси
			Evrerel.MathLib.QuaternionD qq = Evrerel.MathLib.QuaternionD.AngleAxis(tAngle, n);
			Evrerel.MathLib.Vector3D p2 = qq * p;

			return p2 * h;
		}

		// Период по текущей угловой скорости
		public override double OrbitPeriod(double jd)
		{
			var delta = 0.001;

			// За пределами
			if (jd - delta / 2.0 < startJD)
				return from.OrbitPeriod(jd);
			if (jd + delta / 2.0 > finishJD)
				return next.OrbitPeriod(jd);

			var deltaJD = finishJD - startJD;
			double t = jd - startJD;

			var angle1 = Evrerel.MathLib.MathEx.Spline(0.0, angle, angleSpeed1, angleSpeed2, deltaJD, t - delta / 2.0);
			var angle2 = Evrerel.MathLib.MathEx.Spline(0.0, angle, angleSpeed1, angleSpeed2, deltaJD, t + delta / 2.0);

			// Period from the angle swept over 0.001 days around jd.
			return 2.0 * Math.PI * delta / Math.Abs(angle1 - angle2);
		}
	}
}
