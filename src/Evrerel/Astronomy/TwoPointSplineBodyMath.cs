using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    /// <summary>
    /// Motion from X1(from the Parent) with S1(from the Parent) towards X2(from the Parent) with S2(from the Parent).
    /// https://arxiv.org/pdf/0911.0510.pdf
    /// Two point spline
    /// </summary>
    public class TwoPointSplineBodyMath : BaseBodyMath
    {
        #region double parameters
        /// <summary>
        /// Time origin for the cubic; GetPosition uses t = jd - startJD.
        /// </summary>
        private double startJD;
        private double T;// time in days of movement
        #endregion

        #region Vector3D parameters
        private Vector3D S1;//start speed vector and the curvature of the curve
        private Vector3D S2;//final speed vector and the curvature of the curve
        private Vector3D X1;//Coordinates in the Parent's system startJD
        private Vector3D X2;//Coordinates in the Parent's system finishJD
        private Vector3D A;
        private Vector3D B;
        #endregion

        /// <summary>
        /// The caches of parent, from and next must already be assigned, because SetStartXS and
        /// SetFinishXS read them.
        /// </summary>
        public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double startJD, double finishJD)
        {
            this.startJD = startJD;
            T = finishJD - startJD;
            SetStartXS(parent, from, startJD, out X1, out S1);
            SetFinishXS(parent, next, finishJD, out X2, out S2);

            FinishInit();
        }
        public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath from, Vector3D X2, Vector3D S2, double startJD, double finishJD)
        {
            this.startJD = startJD;
            T = finishJD - startJD;
            SetStartXS(parent, from, startJD, out X1, out S1);
            this.X2 = X2;
            this.S2 = S2;

            FinishInit();
        }
        public TwoPointSplineBodyMath(IBodyMath parent, Vector3D X1, Vector3D S1, IBodyMath next, double startJD, double finishJD)
        {
            this.startJD = startJD;
            T = finishJD - startJD;
            this.X1 = X1;
            this.S1 = S1;
            SetFinishXS(parent, next, finishJD, out X2, out S2);
            FinishInit();
        }
        public TwoPointSplineBodyMath(IBodyMath parent, Vector3D X1, Vector3D S1, Vector3D X2, Vector3D S2, double startJD, double finishJD)
        {
            this.startJD = startJD;
            T = finishJD - startJD;
            this.X1 = X1;
            this.S1 = S1;
            this.X2 = X2;
            this.S2 = S2;

            FinishInit();
        }

        /// <summary>
        /// S1 is a backward finite difference over dT, taken relative to the parent. dT is at most
        /// 0.0001 days and shrinks for short orbits or short valid ranges. An infinite period with
        /// an infinite range leaves dT at 0.0001.
        /// </summary>
        public static void SetStartXS(IBodyMath parent, IBodyMath from, double startJD, out Vector3D X1, out Vector3D S1)
        {
            X1 = from.Cache.GetRealPositionFromCache(startJD) - parent.Cache.GetRealPositionFromCache(startJD);
            double limitPeriod = double.IsInfinity(from.MaxValidDate) || double.IsInfinity(from.MinValidDate) ? double.PositiveInfinity : (from.MaxValidDate - from.MinValidDate);
            double dT = Math.Min(0.0001, Math.Min(from.OrbitPeriod(startJD), limitPeriod) / 10000);
            var previousPosition = from.Cache.GetRealPositionFromCache(startJD - dT) - parent.Cache.GetRealPositionFromCache(startJD - dT);
            S1 = (X1 - previousPosition) / dT;// speed vector
        }
        /// <summary>
        /// Uses a forward difference after finishJD, so next's position must be obtainable just
        /// past finishJD.
        /// </summary>
        public static void SetFinishXS(IBodyMath parent, IBodyMath next, double finishJD, out Vector3D X2, out Vector3D S2)
        {
            X2 = next.Cache.GetRealPositionFromCache(finishJD) - parent.Cache.GetRealPositionFromCache(finishJD);
            double limitPeriod = double.IsInfinity(next.MaxValidDate) || double.IsInfinity(next.MinValidDate) ? double.PositiveInfinity : (next.MaxValidDate - next.MinValidDate);
            double dT = Math.Min(0.0001, Math.Min(next.OrbitPeriod(finishJD), limitPeriod) / 10000);
            var nextPosition = next.Cache.GetRealPositionFromCache(finishJD + dT) - parent.Cache.GetRealPositionFromCache(finishJD + dT);
            S2 = (nextPosition - X2) / dT;// speed vector
        }

        /// <summary>
        /// Hermite coefficients chosen so that the four end conditions below hold. T must be
        /// nonzero.
        /// </summary>
        private void FinishInit()
        {
            //position = A * Math.Pow(t, 3) + B * Math.Pow(t, 2) + S1 * t + X1
            //speed = 3 * A * Math.Pow(t, 2) + 2 * B * t + S1
            //positionOf(0) = X1;
            //positionOf(T) = X2;
            //speedOf(0) = S1;
            //speedOf(T) = S2;
            A = (S2 + S1) / (T * T) + 2 * (X1 - X2) / (T * T * T);
            B = 3 * (X2 - X1) / (T * T) - S2 / T - 2 * S1 / T;

            // This is a pseudo-period: the time for a full turn at the mean angular rate between
            // X1 and X2. The floor of 0.01 on the angle keeps it finite when X1 and X2 are
            // collinear.
            orbitPeriod = Math.PI * 2 * T / Math.Max(0.01, Vector3D.Angle(X1, X2));
            orbitSize = Math.Sqrt(Math.Max(X1.sqrMagnitude, X2.sqrMagnitude));
            curvature = 10000;
            minValidDate = startJD;
        }

        /// <summary>
        /// No clamping here, so dates outside the range extrapolate the cubic.
        /// </summary>
        public override Vector3D GetPosition(double jd)
        {
            double t = jd - startJD;
            var result = A * (t * t * t) + B * (t * t) + S1 * t + X1; // position
            // When GetAltitude is set, only the direction from the cubic is kept, and the length
            // comes from the delegate.
            if (GetAltitude == null)
                return result;
            return result.normalized * GetAltitude.Invoke(jd);
        }

        public delegate double GetAltitudeDelegate(double jd);
        /// <summary>
        /// For descent from acceleration block
        /// </summary>
        public GetAltitudeDelegate GetAltitude;
    }
}
