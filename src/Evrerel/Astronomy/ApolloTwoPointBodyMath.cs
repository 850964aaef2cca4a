using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    /// <summary>
    /// Motion from X1(from the Parent) with S1(from the Parent) towards X2(from the Parent) with S2(from the Parent).
    /// https://arxiv.org/pdf/0911.0510.pdf
    /// Deliberate acceleration and deceleration
    /// Two point spline
    /// </summary>
    public class ApolloTwoPointBodyMath : BaseBodyMath
    {
        #region double parameters
        /// <summary>
        /// Start of the motion; GetPosition measures time in days from here, and minValidDate is
        /// set equal to it.
        /// </summary>
        private double startJD;
        private double T; // time in days of movement
        #endregion

        #region Vector3D parameters
        private Vector3D S1; //start speed vector and the curvature of the curve
        private Vector3D S2; //final speed vector and the curvature of the curve
        private Vector3D X1; //Coordinates in the Parent's system on startJD
        private Vector3D X2; //Coordinates in the Parent's system on finishJD
        /// <summary>
        /// position coefficients = A * T ^ 3 + B * T ^ 2 + S1
        /// </summary>
        private Vector3D A;
        /// <summary>
        /// position coefficients = A * T ^ 3 + B * T ^ 2 + S1
        /// </summary>
        private Vector3D B;
        #endregion

        #region double parameters of acceleration and curvature
        /// <summary>
        /// curvature of the curve(2 to ∞)
        /// </summary>
        private double C1;
        /// <summary>
        /// curvature of the curve
        /// </summary>
        private double C2;
        /// <summary>
        /// max acceleration coefficient
        /// </summary>
        private double C_;
        /// <summary>
        /// acceleration time
        /// </summary>
        private double T1;
        /// <summary>
        /// deceleration time
        /// </summary>
        private double T2;
        /// <summary>
        /// max acceleration
        /// </summary>
        private double acc;
        #endregion

        /// <summary>
        /// Start and end states come from the cached real positions of from and next, each taken
        /// relative to parent, so all three caches must be set before construction.
        /// </summary>
        public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double startJD, double finishJD, double geometry = 1.0)
        {
            TwoPointSplineBodyMath.SetStartXS(parent, from, startJD, out X1, out S1);
            TwoPointSplineBodyMath.SetFinishXS(parent, next, finishJD, out X2, out S2);
            CalculateCurveForm(geometry);
            FinishInit(startJD, finishJD);
        }
        public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath from, Vector3D X2, Vector3D S2, double startJD, double finishJD, double geometry = 1.0)
        {
            TwoPointSplineBodyMath.SetStartXS(parent, from, startJD, out X1, out S1);
            this.X2 = X2;
            this.S2 = S2;
            CalculateCurveForm(geometry);
            FinishInit(startJD, finishJD);
        }
        public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D X1, Vector3D S1, IBodyMath next, double startJD, double finishJD, double geometry = 1.0)
        {
            this.X1 = X1;
            this.S1 = S1;
            TwoPointSplineBodyMath.SetFinishXS(parent, next, finishJD, out X2, out S2);
            CalculateCurveForm(geometry);
            FinishInit(startJD, finishJD);
        }
        public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D X1, Vector3D S1, IBodyMath next, double startJD, double finishJD, double startCurve, double finishCurve)
        {
            this.X1 = X1;
            this.S1 = S1;
            TwoPointSplineBodyMath.SetFinishXS(parent, next, finishJD, out X2, out S2);
            CalculateCurveForm(startCurve, finishCurve);
            FinishInit(startJD, finishJD);
        }
        public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D X1, Vector3D S1, Vector3D X2, Vector3D S2, double startJD, double finishJD, double geometry = 1.0)
        {
            this.X1 = X1;
            this.S1 = S1;
            this.X2 = X2;
            this.S2 = S2;
            CalculateCurveForm(geometry);
            FinishInit(startJD, finishJD);
        }
        /// <summary>
        /// Turns the speed magnitudes into C1 and C2, where the smaller of the two becomes
        /// 1/geometry. For example, |S1|=2, |S2|=4 and geometry=1 give C1=1 and C2=2. A zero speed
        /// gives 0/0, which is NaN.
        /// </summary>
        private void CalculateCurveForm(double geometry)
        {
            var m_X1 = S1.magnitude;//start speed
            var m_X2 = S2.magnitude;//finish speed
            var mabs = Math.Min(m_X1, m_X2) * geometry;

            C1 = m_X1 / mabs;
            C2 = m_X2 / mabs;
        }
        /// <summary>
        /// C1 and C2 are set straight from the given curves. A zero curve divides by zero.
        /// </summary>
        private void CalculateCurveForm(double startCurve, double finishCurve)
        {
            C1 = S1.magnitude / startCurve;//start speed
            C2 = S2.magnitude / finishCurve;//finish speed
        }

        /// <summary>
        /// Must run after X1, S1, X2, S2 and C1, C2 are set, because it rescales S1 and S2 and
        /// builds A and B from them. finishJD must be greater than startJD, otherwise T is zero and
        /// the divisions fail.
        /// </summary>
        private void FinishInit(double startJD, double finishJD)
        {
            this.startJD = startJD;
            T = finishJD - startJD;
            C_ = 0.75;

            // This is the acceleration that takes tCoef from C1 down to C_ and from C_ up to C2.
            // With C1=1, C2=2, C_=0.75 and T=1: (0.0625+1.5625)/0.5 = 3.25.
            acc = ((C1 - C_) * (C1 - C_) + (C2 - C_) * (C2 - C_)) / (2 * T * (1 - C_)); //acceleration
            // The two ramps together take (C1-C_)/acc + (C2-C_)/acc of time, which must fit inside
            // T. If they would not, C_ is recomputed and acc is chosen so the ramps exactly fill
            // T.
            if (acc < (C1 + C2 - 2 * C_) / T)
            {
                var c = 2 * C1 + 2 * C2 - C1 * C1 - C2 * C2;
                var d = 16 - 8 * c;
                // Max(0, d) keeps Sqrt off negative values when c exceeds 2.
                C_ = 1 - Math.Sqrt(Math.Max(0, d)) / 4; //max posible acceleration coefficient
                acc = (C1 + C2 - 2 * C_) / T; //acceleration
            }
            // T1 marks the end of the deceleration from rate C1, and T2 marks the start of the
            // acceleration back up to rate C2.
            T1 = (C1 - C_) / acc;
            T2 = T - (C2 - C_) / acc;

            // The speeds are divided by C1 and C2 so that, after the time rescaling in
            // GetPosition, the real velocity at each end matches the original S1 and S2.
            S1 /= C1;
            S2 /= C2;

            //position = A * Math.Pow(t, 3) + B * Math.Pow(t, 2) + S1 * t + X1
            //positionOf(0) = X1;
            //positionOf(T) = X2;
            A = (S2 + S1) / (T * T) + 2 * (X1 - X2) / (T * T * T);
            B = 3 * (X2 - X1) / (T * T) - S2 / T - 2 * S1 / T;

            // This is a pseudo-period: the time for a full turn at the mean angular rate between
            // X1 and X2. The floor of 0.01 on the angle keeps it finite when X1 and X2 are
            // collinear.
            orbitPeriod = Math.PI * 2 * T / Math.Max(0.01, Vector3D.Angle(X1, X2));
            orbitSize = Math.Sqrt(Math.Max(X1.sqrMagnitude, X2.sqrMagnitude));
            curvature = 10000;
            minValidDate = startJD;
            maxValidDate = finishJD;
        }

        /// <summary>
        /// Dates are clamped to the valid range, so outside it the body holds its end positions.
        /// </summary>
        public override Vector3D GetPosition(double jd)
        {
            double t = (MathEx.clamp(jd, minValidDate, maxValidDate) - startJD);
            //the time course of the position multiplier
            double tCoef;
            if (t < T1)
                tCoef = C1 * t - acc * t * t / 2;
            else
                if (t < T2)
                tCoef = (C1 + C_) / 2 * T1 + (t - T1) * C_;
            else
                tCoef = (C1 + C_) / 2 * T1 + (t - T1) * C_ + acc * (t - T2) * (t - T2) / 2;
            // The same cubic as TwoPointSplineBodyMath, but evaluated at the warped time tCoef
            // instead of t.
            return A * (tCoef * tCoef * tCoef) + B * (tCoef * tCoef) + S1 * tCoef + X1;
        }
    }
}
