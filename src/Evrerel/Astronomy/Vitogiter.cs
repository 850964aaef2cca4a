/*
 * Body-motion models derived from BaseBodyMath, each of which gives a body's position at a Julian
 * date. SplineBodyMath stores one cubic segment per sample and finds the segment by binary search
 * over JD. It can also add start and finish offsets with a cosine ramp, so its path meets a
 * position taken from another model; setting an offset reads the parent position from Cache and
 * then resets the cache. StationaryBodyMath pins a point to a rotating parent, and
 * SuperpositionBodyMath sums two models. TwoPointCircleBodyMath splines radius, height and angle
 * between two points, and TwoPointEllipseBodyMath evaluates a conic at a uniformly growing angle.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
	/// <summary>
	/// On segment i the position is A*D^3 + B*D^2 + S*D + X, where D = jd - JD[i].
	/// </summary>
	public class SplineBodyMath : BaseBodyMath {
		double[] JD;
		double[] periods;//orbit periods for each accounted point
		/// <summary>
		/// The infinite defaults make both range tests in GetPosition false, so no correction is
		/// added until FinishCorrection or StartCorrection sets these fields.
		/// </summary>
		double finishCorrectionStartJD = double.PositiveInfinity;
		double startCorrectionFinishJD = double.NegativeInfinity;
		Vector3D[] A;
		Vector3D[] B;
		Vector3D[] S;
		Vector3D[] X;

		Vector3D finishCorrection;
		double finishCorrectionDuration;

		Vector3D startCorrection;
		double startCorrectionDuration;

		public SplineBodyMath(string path) {
			// Paths ending in .bin are read from streaming assets, and any other path is loaded as
			// a Resources TextAsset.
			byte[] binary = (path.EndsWith(".bin"))? Utils.LoadBinaryFromStreamingAssets(System.IO.Path.Combine(Application.streamingAssetsPath, path)) : (Resources.Load(path) as TextAsset).bytes;
			double[] doubles = new double[binary.Length / sizeof(double)];
			Buffer.BlockCopy(binary, 0, doubles, 0, binary.Length);
			// Each record holds 14 doubles: JD, period, then the x, y and z of A, B, S and X in
			// that order.
			int N = doubles.Length / 14;
			JD = new double[N];
			periods = new double[N];
			A = new Vector3D[N];
			B = new Vector3D[N];
			S = new Vector3D[N];
			X = new Vector3D[N];
			for (int i = 0; i != N; i++) {
				int offset = 14 * i;
				JD[i] = doubles[offset++];
				periods[i] = doubles[offset++];
				double x = doubles[offset++];
				double y = doubles[offset++];
				double z = doubles[offset++];
				// Every vector in the record gets the same remapping, from (x, y, z) to (-x, z,
				// -y).
				A[i] = new Vector3D(-x, z, -y);
				x = doubles[offset++];
				y = doubles[offset++];
				z = doubles[offset++];
				B[i] = new Vector3D(-x, z, -y);
				x = doubles[offset++];
				y = doubles[offset++];
				z = doubles[offset++];
				S[i] = new Vector3D(-x, z, -y);
				x = doubles[offset++];
				y = doubles[offset++];
				z = doubles[offset++];
				X[i] = new Vector3D(-x, z, -y);
			}
			// The last two doubles of the buffer are read as the total swept angle and the orbit
			// size. For example, a span of 100 days with an angle of 4π gives a period of 50 days.
			this.orbitPeriod = (2.0 * Math.PI) * (JD[JD.Length - 1] - JD[0]) / doubles[doubles.Length - 2];//accurate math
			this.orbitSize = doubles[doubles.Length - 1];
			this.curvature = 1e4;
			this.minValidDate = JD[0];
		}

		public SplineBodyMath(Vector3D[] positions/*in parent's equator local space (decart)*/, Vector3D[] speeds, double[] JDs) {
			X = positions;
			S = speeds;
			JD = JDs;
			int size = positions.Length;
			periods = new double[size];
			A = new Vector3D[size];
			B = new Vector3D[size];
			double orbitMeasureF = 0;
			double orbitMeasureC = X[0].magnitude;
			for (int i = 0; i != size - 1; i++) {
				double dT = JD[i + 1] - JD[i];
				// These Hermite coefficients make the cubic reach X[i+1] with derivative S[i+1] at
				// D = dT, so neighbouring segments join in both position and speed.
				A[i] = (S[i + 1] + S[i]) / (dT * dT) + 2.0 * (X[i] - X[i + 1]) / (dT * dT * dT);
				B[i] = 3.0 * (X[i + 1] - X[i]) / (dT * dT) - S[i + 1] / dT - 2.0 * S[i] / dT;
				var angle = Vector3D.Angle(X[i], X[i + 1]);
				// The angle swept in one segment is scaled up to a full turn. The floor of 0.01
				// keeps a zero angle from dividing by zero.
				periods[i] = 2.0 * Math.PI * dT / Math.Max(0.01, angle);
				orbitMeasureF += angle;
				orbitMeasureC = Math.Max(orbitMeasureC, X[i + 1].magnitude);
			}
			this.orbitPeriod = (2.0 * Math.PI) * (JD[JD.Length - 1] - JD[0]) / orbitMeasureF;
			this.orbitSize = orbitMeasureC;
			// The last sample has no following segment, so it takes the whole-path period.
			periods[size - 1] = orbitPeriod;
			this.curvature = 1e4;
			this.minValidDate = JD[0];
		}

		/// <summary>
		/// Returns the largest i with JD[i] &lt;= jd, clamped to the ends. For JD = {0, 10, 20} and
		/// jd = 15 it returns 1. Before JD[0] it returns 0, so D is negative and the first cubic is
		/// extrapolated.
		/// </summary>
		int FindJDInList(double jd) {
			if (jd <= JD[0])
				return 0;
			if (jd >= JD[JD.Length - 1])
				return JD.Length - 1;
			int lo = 0;
			int hi = JD.Length - 1;
			// The loop keeps JD[lo] <= jd < JD[hi].
			while (hi - lo > 1) {
				int mid = (lo + hi) / 2;
				if (jd < JD[mid])
					hi = mid;
				else
					lo = mid;
			}
			return lo;
		}

		public override Vector3D GetPosition(double jd) {
			int index = FindJDInList(jd);
			double D = jd - JD[index];
			Vector3D res = A[index] * (D * D * D) + B[index] * (D * D) + S[index] * D + X[index];
			if (jd < startCorrectionFinishJD) { 
				double factor = MathEx.clamp01((startCorrectionFinishJD - jd) / startCorrectionDuration);
				// The cosine ease goes from 0 at startCorrectionFinishJD to the full offset at the
				// correction JD, and stays at 1 before that because of the clamp.
				factor = 0.5 + 0.5 * Math.Cos(Math.PI * (factor - 1.0));
				res += startCorrection * factor;
			}
			if (jd > finishCorrectionStartJD) {
				double factor = MathEx.clamp01((jd - finishCorrectionStartJD) / finishCorrectionDuration);
				// Mirrors the start ramp: the factor is 0 at finishCorrectionStartJD and 1 from
				// the correction JD onward.
				factor = 0.5 + 0.5 * Math.Cos(Math.PI * (factor - 1.0));
				res += finishCorrection * factor;
			}
			return res;
		}

		public override double OrbitPeriod(double jd) {
			int index = FindJDInList(jd);
			double period = periods[index];
			if (index < periods.Length - 1) {
				// Interpolates linearly toward the next sample's period; for periods of 10 and 20,
				// halfway gives 15. The last index returns its own value.
				double factor = (jd - JD[index]) / (JD[index + 1] - JD[index]);
				period = period * (1.0 - factor) + periods[index + 1] * factor;
			}
			return period;
		}

		/// <summary>
		/// realPos = parentPos + finishCorrection + splinePosition(JD)
		/// </summary>
		public void FinishCorrection(Vector3D realPos, double JD, double duration) {
			// GetPosition is called before the new window is stored, so any correction already
			// active at JD is part of the offset.
			finishCorrection = realPos - Cache.ParentPosition(JD) - GetPosition(JD);
			this.finishCorrectionStartJD = JD - duration;
			finishCorrectionDuration = duration;
			Cache.ResetCache();
		}

		public void FinishCorrection(IBodyMath next, double JD, double duration) {
			// The target is the other model's cached real position at the same JD.
			FinishCorrection(next.Cache.GetRealPositionFromCache(JD), JD, duration);
		}

		/// <summary>
		/// realPos = parentPos + startCorrection + splinePosition(JD)
		/// </summary>
		public void StartCorrection(Vector3D realPos, double JD, double duration) {
			startCorrection = realPos - Cache.ParentPosition(JD) - GetPosition(JD);
			// The start window runs forward from JD for duration days.
			this.startCorrectionFinishJD = JD + duration;
			startCorrectionDuration = duration;
			Cache.ResetCache();
		}
		public void StartCorrection(IBodyMath from, double JD, double duration) {
			StartCorrection(from.Cache.GetRealPositionFromCache(JD), JD, duration);
		}
		/// <summary>
		/// Earliest pos saved
		/// </summary>
		public double FirstJD {
			get {
				return JD[0];
			}
		}
		/// <summary>
		/// Last pos saved
		/// </summary>
		public double LastJD {
			get {
				return JD[JD.Length - 1];
			}
		}
	}

	/// <summary>
	/// Keeps a fixed longitude/latitude point at a given distance, carried along by the parent's
	/// orientation and spin.
	/// </summary>
	public class StationaryBodyMath : BaseBodyMath {
		IBodyMath parent;
		Vector3D originalPosition;

		public double latitude, longitude, altitude;

		public StationaryBodyMath(IBodyMath parent, double latitude, double longitude, double altitude) {
			this.parent = parent;
			this.latitude = latitude;
			this.longitude = longitude;
			this.altitude = altitude;
			this.originalPosition = MathEx.LonLatDegToDecart(longitude, latitude) * altitude;
			this.orbitSize = altitude;
			// One loop takes one parent rotation; the absolute value drops the sign of
			// RotationPeriod.
			this.orbitPeriod = System.Math.Abs(parent.RotationPeriod);
		}
		public override bool HasRotation() {
			return true;
		}
		public override QuaternionD GetEquatorOrientation(double jd) {
			var pos = GetPosition(jd);
			// The view looks along a direction orthogonal to the position with up along the
			// position, and then x is negated.
			var res = QuaternionD.LookRotation(pos.orthogonal.normalized, pos.normalized);
			res.x = -res.x;
			return res;
		}
		public override Vector3D GetPosition(double jd) {
			var a = parent.GetEquatorOrientation(jd);
			var s = parent.GetSpin(jd);
			// The conjugate of spin times orientation carries the body-fixed point into the parent
			// frame before Rh2Lh2 is applied.
			var conj = QuaternionD.Rh2Lh2(QuaternionD.Conjugate(s * a));
			return conj * originalPosition;
		}
	}

	public class SuperpositionBodyMath : BaseBodyMath {
		IBodyMath parentBody;
		IBodyMath childBody;

		public SuperpositionBodyMath(IBodyMath parentBody, IBodyMath childBody) {
			this.parentBody = parentBody;
			this.childBody = childBody;
			// The valid range is the overlap of both inputs' ranges.
			this.minValidDate = Math.Max(parentBody.MinValidDate, childBody.MinValidDate);
			this.maxValidDate = Math.Min(parentBody.MaxValidDate, childBody.MaxValidDate);
			curvature = 1e4;
		}

		public override Vector3D GetPosition(double jd) {
			return parentBody.GetPosition(jd) + childBody.GetPosition(jd);
		}

		public override double OrbitPeriod(double jd) {
			// Takes the longer of the two periods; the sizes are added.
			return Math.Max(parentBody.OrbitPeriod(jd), childBody.OrbitPeriod(jd));
		}

		public override double OrbitSize(double jd) {
			return parentBody.OrbitSize(jd) + childBody.OrbitSize(jd);
		}
	}

	public class TwoPointCircleBodyMath : BaseBodyMath {
		public delegate double GetRadiusDelegate(double jd);
		public delegate double GetYDelegate(double jd);
		public GetRadiusDelegate GetRadius = null;//set this if you want to perform training accurately depending on JD
		public GetYDelegate GetY = null;//set this if you want to perform training along Y, for example, walking upstairs

		Vector3D x1, x2;
		Vector3D axis;

		double JD1, T;

		double fi;//angle between X1 and X2

		double dfi1, dfi2;

		double dr1, dr2;
		double r1, r2;

		double dy1, dy2;
		double y1, y2;

		public TwoPointCircleBodyMath(Vector3D X1 /*horizontal vector from parent to X1*/, Vector3D X2 /*horizontal vector from parent to X2*/, Vector3D S1 /*projection of speed of body at JD1 on X1*/, Vector3D S2 /*projection of speed of body at JD2 on X2*/, double JD1, double JD2) {
			this.JD1 = JD1;
			T = JD2 - JD1;

			this.y1 = X1.y;
			this.y2 = X2.y;

			this.dy1 = S1.y;
			this.dy2 = S2.y;
			// Heights are splined separately, so zeroing y leaves radii, directions and angles
			// purely horizontal.
			X1.y = X2.y = 0;
			S1.y = S2.y = 0;
			//Maths
			r1 = X1.magnitude;
			r2 = X2.magnitude;
			x1 = X1 / r1;
			x2 = X2 / r2;
			dr1 = Vector3D.Dot(S1, X1.normalized);
			dr2 = Vector3D.Dot(S2, X2.normalized);
			double dt = 0.0001;
			// Angular rates are estimated numerically by advancing each point along its speed for
			// 0.0001.
			dfi1 = Vector3D.Angle(X1, X1 + S1 * dt) / dt;
			dfi2 = Vector3D.Angle(X2, X2 + S2 * dt) / dt;
			axis = Vector3D.down;
			fi = LaunchBodyMath.GetAngle(X1, X2, axis, (dfi1 + dfi2) / 2.0, T);//sign is adjusted with axis
			// This is the period if the angle fi is swept every T.
			orbitPeriod = T * 2.0 * Math.PI / fi;
			orbitSize = Math.Max(r1, r2);
		}

		public override Vector3D GetPosition(double jd) {
			double t = jd - JD1;
			double r = GetRadius == null ? MathEx.Spline(r1, r2, dr1, dr2, T, t) : GetRadius(jd);
			double y = GetY == null ? MathEx.Spline(y1, y2, dy1, dy2, T, t) : GetY(jd);
			// The angle runs from 0 at JD1 to fi at JD1 + T and rotates the unit x1 about the down
			// axis.
			double fi = MathEx.Spline(0, this.fi, dfi1, dfi2, T, t);
			return QuaternionD.AngleAxis(fi, axis) * x1 * r + Vector3D.up * y;
		}
	}

	public class TwoPointEllipseBodyMath : BaseBodyMath {
		Vector3D C;//centr of orbit in parent-local space
		Vector3D axis;
		Vector3D X1;//x vector in parent-local space. Orbit is parallel to x and z in local space
		Vector3D X2;

		double JD1, JD2;
		double A;//big axis radius in x
		double E;
		double fi;//angle between X1 and X2
		double d1; //derivative of true anomaly at JD1
		double d2; //derivative of true anomaly at JD2

		public QuaternionD orbitFrame;//frame for orbital plane in parent-local space

		public override Vector3D GetPosition(double jd) {
			// The angle grows uniformly, one full turn per orbitPeriod.
			double fi = ((jd - JD1) * 2 * Math.PI / orbitPeriod);
			var x = QuaternionD.AngleAxis(fi, axis) * X1;
			// Conic radius: E = 0 gives a constant A, and E = 0.5 at fi = 0 gives A*0.75/1.5 =
			// 0.5A.
			double r = A * (1 - E * E) / (1 + E * Math.Cos(fi));
			return orbitFrame * (x * r + C);
		}
	}
}
