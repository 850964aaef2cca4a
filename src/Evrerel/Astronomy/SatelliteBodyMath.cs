using System;
using System.Collections.Generic;

using Zeptomoby.OrbitTools;

namespace Evrerel.Astronomy
{
	public class SatelliteBodyMath : BaseBodyMath
	{
		Zeptomoby.OrbitTools.Orbit _orbit;
		List<Zeptomoby.OrbitTools.Orbit> _orbits;

		// Позиция отстает от истино прохождения азимута (вернее искажение есть из-за расчетной модели с учетом прецессии)
		// Константа коррекции
		double cycleJD;
		Evrerel.MathLib.Vector3D cycleCorrection;

		public SatelliteBodyMath(Orbit orbit)
		{
			_orbit = orbit;
			// Valid from a year before epoch.
			minValidDate = _orbit.Epoch.Date - 365.0;

			orbitPeriod = _orbit.Period.TotalDays;
			orbitSize = _orbit.SemiMajor;

			cycleJD = _orbit.Epoch.Date + 365.0;
			// Drift after one period, a year past epoch, used to close the loop when positions are
			// repeated.
			cycleCorrection = Position(cycleJD) - Position(cycleJD + orbitPeriod);
		}

		public override Evrerel.MathLib.Vector3D GetPosition(double jd)
		{
			// Orbits are asked for in TDB; the element set's epoch is UTC.
			jd = (double)AstroDate.TDBtoUTC(jd);
			// Dates before minValidDate are held at minValidDate.
			jd = Math.Max(jd, minValidDate);

			// Конец орбиты - мотаем до момента с максимальной коррекцией
			if (jd > cycleJD)
			{
				// After cycleJD one period is replayed with a linear drift correction, so no
				// propagation far from epoch.
				jd = cycleJD + Evrerel.MathLib.MathEx.Remainder(jd - cycleJD, orbitPeriod);

				return Position(jd) + cycleCorrection * (jd - cycleJD) / orbitPeriod;
			}

			return Position(jd);
		}

		Evrerel.MathLib.Vector3D Position(double jd)
		{
			// Берем первую орбиту, если не задан список, иначе последнюю с датой эпохи не позже позиции
			Zeptomoby.OrbitTools.Orbit orbit;
			if (_orbits != null)
			{
				orbit = _orbits[0];
				for (int i = _orbits.Count - 1; i >= 0; --i)
				{
					// Takes the latest element set whose epoch is before jd; _orbits must stay
					// sorted by epoch.
					if (_orbits[i].Epoch.Date < jd)
					{
						orbit = _orbits[i];
						break;
					}
				}
			}
			else
				orbit = _orbit;

			// The propagator takes minutes since epoch.
			double m = (jd - orbit.Epoch.Date) * 24.0 * 60.0;
			Eci pos = orbit.getPosition(m);

			// В километрах
			pos.SetUnitsKm();

			// Переводим единицы
			Vector v = pos.Position;
			// [км] / [радиус Земли в км]
			v.Mul(0.0001569612305760477);

			// Координатные системы
			var p = new Evrerel.MathLib.Vector3D(-v.X, v.Z, -v.Y);

			// Поворот на наклон экватора
			p = J2000EquatorFrameRot * p;

			return p;
		}

		// Географические координаты спутника для заданного времени
		public Zeptomoby.OrbitTools.CoordGeo GetCoordGeo(double jd)
		{
			jd = Evrerel.MathLib.MathEx.clamp(jd, minValidDate, maxValidDate);

			Orbit orbit = _orbit;
			if (_orbits != null)
			{
				// Falls back to the first set when every epoch is at or after jd.
				orbit = _orbits.FindLast(o => o.Epoch.Date < jd);
				if (orbit == null)
					orbit = _orbits[0];
			}

			double m = (jd - orbit.Epoch.Date) * 24.0 * 60.0;
			Eci pos = orbit.getPosition(m);

			return pos.toGeo();
		}

		public void AddTles(List<Zeptomoby.OrbitTools.Orbit> tles)
		{
			if (_orbits == null)
				_orbits = new List<Zeptomoby.OrbitTools.Orbit>();

			// По эпохе в список
			foreach (var tle in tles)
			{
				// Inserting before the first later epoch keeps the list sorted; equal epochs keep
				// their arrival order.
				int indx = _orbits.FindIndex(o => o.Epoch.Date > tle.Epoch.Date);
				// Не нашли следующую орбиту, добавляем в конец
				if (indx < 0)
					indx = _orbits.Count;

				_orbits.Insert(indx, tle);
			}

			// Увеличиваем интервал действительности
			minValidDate = _orbits[0].Epoch.Date;
		}

		public string NoradId
		{
			get
			{
				return _orbit.SatNoradId;
			}
		}

		public double Eccentricity
		{
			get
			{
				return _orbit.Eccentricity;
			}
		}

		/// <summary>
		/// Tilt about X by the J2000 obliquity in radians, from equatorial to ecliptic orientation.
		/// </summary>
		public static Evrerel.MathLib.QuaternionD J2000EquatorFrameRot = Evrerel.MathLib.QuaternionD.AngleAxis(-0.4090928022894658, Evrerel.MathLib.Vector3D.right);
	}
}
