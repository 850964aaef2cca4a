using System;
using Evrerel.MathLib;
namespace Evrerel.Astronomy
{
    /// <summary>
    /// Motion from X1(from the Parent) with S1(in the Parent's system) towards X2(from the Parent) with S2(in the Parent's system).
    /// http://www.planetpixelemporium.com/tutorialpages/spline.html
    /// Cubic Bézier Curves
    /// </summary>
    public class BezierBodyMath : BaseBodyMath
    {
        #region double parameters
        private double startJD;
        private double T;// time in days of movement
        private double finishCoef;
        #endregion

        #region Vector3D parameters
        private Vector3D X1;//Coordinates in the Parent's system startJD
        private Vector3D X2;//Coordinates in the Parent's system finishJD
        private Vector3D S1;//start speed vector and the curvature of the curve
        private Vector3D S2;//final speed vector and the curvature of the curve
        private Vector3D Y1;
        private Vector3D Y2;
        #endregion

        /// <summary>
        /// The control points sit along the end velocities at a distance scaled by D12, which is
        /// the chord length divided by the mean speed. A chord of 10 and speeds of 2 and 3 give
        /// D12=4.
        /// </summary>
        public BezierBodyMath(IBodyMath parent, IBodyMath from, IBodyMath next, double startJD, double finishJD, double startCoef, double finishCoef)
        {
            this.startJD = startJD;
            this.finishCoef = finishCoef;
            T = finishJD - startJD;
            TwoPointSplineBodyMath.SetStartXS(parent, from, startJD, out X1, out S1);
            TwoPointSplineBodyMath.SetFinishXS(parent, next, finishJD, out X2, out S2);

            double D12 = (X2 - X1).magnitude * 2 / (S1.magnitude + S2.magnitude);
            Y1 = X1 + S1 * startCoef * D12;
            Y2 = X2 - S2 * finishCoef * D12;
            orbitPeriod = Math.PI * 2 * T / Math.Max(0.01, Vector3D.Angle(X1, X2));
            orbitSize = Math.Sqrt(Math.Max(X1.sqrMagnitude, X2.sqrMagnitude));
        }
        /// <summary>
        /// Pulls the final velocity inward along X2's direction and rebuilds Y2. Y1 is left
        /// unchanged.
        /// </summary>
        public void SetLanding(double coef)
        {
            S2 -= X2.normalized * coef;
            double D12 = (X2 - X1).magnitude * 2 / (S1.magnitude + S2.magnitude);
            Y2 = X2 - S2 * finishCoef * D12;
        }
        /// <summary>
        /// http://www.planetpixelemporium.com/tutorialpages/spline.html
        /// Cubic Bézier Curves
        /// </summary>
        public override Vector3D GetPosition(double jd)
        {
            // t is normalised to [0,1] over the transfer, and values outside that range
            // extrapolate.
            double t = (jd - startJD) / T;
            double l = 1 - t;
            var result = l * l * l * X1 + 3 * t * l * l * Y1 + 3 * t * t * l * Y2 + t * t * t * X2;
            return result;
        }
    }
}
