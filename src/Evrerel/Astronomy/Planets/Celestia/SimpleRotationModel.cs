/*
 * Describes a body with a fixed pole and a constant spin rate. The pole's right ascension and
 * declination become one fixed orientation, which is tilted into the ecliptic unless the ecliptic
 * flag is set. The spin angle comes from the fraction of the period elapsed.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
    public class SimpleRotationModel : RotationModel
    {
        public static QuaternionD equatorial2ecliptic = QuaternionD.AngleAxis(-23.440276 * 0.017453292519943295, Vector3D.right);

        double _period;

        QuaternionD _orientation;

        bool _ecliptic;

        /// <summary>
        /// Uses the non-ecliptic path, so the pole is tilted by equatorial2ecliptic.
        /// </summary>
        public SimpleRotationModel(double northPoleRA, double northPoleDec, double period) : this(northPoleRA, northPoleDec, period, false)
        {
        }

        public SimpleRotationModel(double northPoleRA, double northPoleDec, double period, bool ecliptic) : base()
        {
            // _ecliptic must be set before northPoleRotation runs, because that method reads it.
            _ecliptic = ecliptic;
            _period = period;
            _orientation = northPoleRotation(northPoleRA, northPoleDec);
        }

        public virtual double Period
        {
            get {
                return _period;
            }
        }
        
        /// <summary>
        /// Keeps only the fractional part of the elapsed periods and negates it. With 2.5 periods
        /// elapsed it returns -0.5; a negative period yielding -0.25 wraps to 0.75, reversing the
        /// spin.
        /// </summary>
        double GetRotation(double t, double rp)
        {
            var f = (t - 2451545) / rp;
            f = (f - Math.Floor(f));

            return f * -1;
        }

        public virtual QuaternionD ComputeSpin(double t)
        {
            var angle = Math.PI * 2.0 * GetRotation(t, _period);
            return QuaternionD.AngleAxis(angle, Vector3D.up);
        }
        
        public virtual QuaternionD ComputeEquatorOrientation(double t)
        {
            return _orientation;
        }

        /// <summary>
        /// The declination tilt about forward comes first, then the right-ascension turn about up;
        /// at dec 90 and RA 0 both are identity.
        /// </summary>
        public QuaternionD northPoleRotation(double raDeg, double decDeg) 
        {
            QuaternionD q1 = QuaternionD.AngleAxis((decDeg - 90) * 0.017453292519943295, Vector3D.forward);
            QuaternionD q2 = QuaternionD.AngleAxis(raDeg * 0.017453292519943295, Vector3D.up);

            if (_ecliptic)
                return q2 * q1;
            else
                return equatorial2ecliptic * q2 * q1;
        }
    }
}
