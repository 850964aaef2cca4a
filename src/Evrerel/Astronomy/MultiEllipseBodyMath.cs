/*
 * Models a body's motion as a chain of elliptical orbits, and for any date uses the orbit whose
 * epoch most recently precedes it. The orbits come either from fixed-width text lines or
 * ready-made from the caller. Both constructors end in FinishInit, which stores one rotation per
 * pair of neighbouring orbits. GetPosition fades that rotation and the radius toward the next
 * orbit, so the position does not jump at an epoch boundary. It then scales the result, turns it
 * out of the orbit frame and adds the optional GetCorrection vector.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
    public class MultiEllipseBodyMath : BaseBodyMath
    {
        /// <summary>
        /// GetCorrection's vector is added after scaling and frame conversion, so it must already
        /// be in GetPosition's output units.
        /// </summary>
        public delegate Vector3D GetCorrectionDelegate(double jd);
        public GetCorrectionDelegate GetCorrection = null;

        List<EllipticalOrbit> _orbits = new List<EllipticalOrbit>();
        /// <summary>
        /// Holds one rotation fewer than there are orbits; entry i belongs to the span between
        /// orbit i and orbit i+1.
        /// </summary>
        List<QuaternionD> _corrections = new List<QuaternionD>();
        double maxEccentricity;

        /// <summary>
        /// Each non-empty line is one fixed-width record; a line shorter than 337 characters makes
        /// Substring throw. OrbitIndex needs the lines in ascending epoch order.
        /// </summary>
        public MultiEllipseBodyMath(string path)
        {
            string[] splits = (
                path.EndsWith(".txt")
                ? Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, path))
                : (Resources.Load(path) as TextAsset).text)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i != splits.Length; ++i)
            {
                string line = splits[i];
                double epoch = Convert.ToDouble(line.Substring(0, 17), CultureInfo.InvariantCulture);
                double eccentricity = Convert.ToDouble(line.Substring(51, 22), CultureInfo.InvariantCulture);
                double inclination = Convert.ToDouble(line.Substring(99, 22), CultureInfo.InvariantCulture);
                double ascendingNode = Convert.ToDouble(line.Substring(123, 22), CultureInfo.InvariantCulture);
                double argOfPericenter = Convert.ToDouble(line.Substring(147, 22), CultureInfo.InvariantCulture);
                double meanAnomaly = Convert.ToDouble(line.Substring(219, 22), CultureInfo.InvariantCulture);
                double semimajorAxis = Convert.ToDouble(line.Substring(267, 22), CultureInfo.InvariantCulture);
                double period = Convert.ToDouble(line.Substring(315, 22), CultureInfo.InvariantCulture);
                _orbits.Add(new EllipticalOrbit(AstroConstants.Pericenter(semimajorAxis, eccentricity), eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, period, epoch, false));

                if (i == 0)
                {
                    this.orbitSize = semimajorAxis * 23481.065876628472;
                }
            }

            _bodyFrame = BodyMath.EclipticFrame;
            _orbitFrame = BodyMath.EclipticFrame;

            FinishInit();
        }

        public MultiEllipseBodyMath(List<EllipticalOrbit> ellipses, RotationModel rotation, ReferenceFrame bodyFrame, IBodyMath parentOfOrbitFrame)
        {
            _orbits = ellipses;
            // Throws on an empty list because the first orbit is read here.
            this.orbitSize = _orbits[0].getBoundingRadius() * 0.0001569612305760477;
            _rotation = rotation;
            _bodyFrame = bodyFrame;
            _orbitFrame = new BodyMeanEquatorFrame(parentOfOrbitFrame);
            FinishInit();
        }

        void FinishInit()
        {
            maxEccentricity = 0;

            for (int i = 0; i != _orbits.Count; ++i)
                maxEccentricity = Math.Max(maxEccentricity, _orbits[i].eccentricity);

            _corrections = new List<QuaternionD>();

            // Both orbits of a pair are evaluated at the later orbit's epoch, and the rotation
            // between their unit directions is kept so GetPosition can turn orbit i onto orbit i+1
            // by that epoch.
            for (int i = 0; i < _orbits.Count - 1; ++i)
            {
                var p1 = _orbits[i].positionAtTime(_orbits[i + 1].epoch);
                var p2 = _orbits[i + 1].positionAtTime(_orbits[i + 1].epoch);
                var c = QuaternionD.FromToRotation(p1.normalized, p2.normalized);

                _corrections.Add(c);
            }
        }

        /// <summary>
        /// Returns the last orbit whose epoch is at or before jd, clamped at both ends. With epochs
        /// 10, 20, 30: jd 25 rejects index 2 and returns 1, jd 5 returns 0, and jd 40 returns 2.
        /// </summary>
        public int OrbitIndex(double jd)
        {
            if (jd <= _orbits[0].epoch)
                return 0;

            if (jd >= _orbits[_orbits.Count - 1].epoch)
                return _orbits.Count - 1;

            for (int i = _orbits.Count - 1; i >= 0; --i)
                if (_orbits[i].epoch <= jd)
                    return i;

            return 0;
        }

        public override Vector3D GetPosition(double jd)
        {
            var i = OrbitIndex(jd);
            var result = _orbits[i].positionAtTime(jd);

            if (i < _orbits.Count - 1)
            {
                var f = (jd - _orbits[i].epoch) / (_orbits[i + 1].epoch - _orbits[i].epoch);
               
                // f is zero at orbit i's own epoch and negative before the first epoch; in both
                // cases the plain orbit position is kept.
                if (f > 0)
                {
                    // This is a cosine ease from 0 to 1. At f = 0, cos(-π) gives t = 0; at f =
                    // 0.5, t = 0.5; at f = 1, t = 1.
                    double t = (Math.Cos(Math.PI * (f - 1)) * 0.5 + 0.5);

                    result = QuaternionD.Slerp(QuaternionD.identity, _corrections[i], t) * result;
                    // The rotation keeps the length, so m0 is orbit i's distance, which is blended
                    // linearly toward orbit i+1's distance with the same t.
                    double m0 = result.magnitude;
                    double m1 = _orbits[i + 1].positionAtTime(jd).magnitude;

                    var newMag = m0 * (1 - t) + m1 * t;
                    result *= newMag / m0;
                }
            }

            // This is the same factor OrbitSize applies, so positions and sizes share units.
            result *= 0.0001569612305760477;

            var iQ = _orbitFrame.getOrientation(jd);
            result = QuaternionD.Conjugate(iQ) * result;
            result.x = -result.x;

            if (GetCorrection != null)
                result += GetCorrection(jd);

            return result;
        }

        public override double OrbitPeriod(double jd)
        {
            int idx = OrbitIndex(jd);
            return _orbits[idx].period;
        }

        public override double OrbitSize(double jd)
        {
            return _orbits[OrbitIndex(jd)].getBoundingRadius() * 0.0001569612305760477;
        }

        public double MaxEccentricity
        {
            get { return maxEccentricity; }
        }

        public double Eccentricity(double jd)
        {
            return _orbits[OrbitIndex(jd)].eccentricity;
        }

        public double FirstJD
        {
            get { return _orbits[0].epoch; }
        }

        public double LastJD
        {
            get { return _orbits[_orbits.Count - 1].epoch; }
        }

        public EllipticalOrbit FirstOrbit
        {
            get { return _orbits[0]; }
        }

        public EllipticalOrbit LastOrbit
        {
            get { return _orbits[_orbits.Count - 1]; }
        }
    }
}
