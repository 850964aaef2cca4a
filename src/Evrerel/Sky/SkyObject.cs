using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using SQLite;

namespace Evrerel.Sky
{
    /// <summary>
    /// Base of every object of the sky. Positions are in scene units (Earth radii) in the J2000
    /// ecliptic frame of the scene: position is taken from the navigator's centre (the Earth's),
    /// realPosition from the Sun. An object with no motion of its own stands at fakeDistance in
    /// the direction of its catalogue ra (hours) and dec (degrees).
    /// </summary>
    public abstract class SkyObject : ISearchObject
    {
        /// <summary>
        /// Base of the values a viewer keeps per object.
        /// </summary>
        public class Cache
        {
        }

        protected string title;
        protected string comment;
        protected IList<string> search;

        public Vector3D position;
        public Vector3D realPosition;
        public Vector3D direction;
        public Vector3D directionFromEarth;

        float _ra, _dec;

        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public virtual string tag { get; set; }

        /// <summary>
        /// Hours. With dec it sets the direction of the catalogue place, kept until Update.
        /// </summary>
        public float ra
        {
            get { return _ra; }
            set { _ra = value; direction = directionFromEarth = SkyUtils.RaDecToWorld(_ra, _dec); }
        }

        public float dec
        {
            get { return _dec; }
            set { _dec = value; direction = directionFromEarth = SkyUtils.RaDecToWorld(_ra, _dec); }
        }
        public virtual float magnitude { get; set; }

        public abstract SkyObjectType type { get; }

        public virtual ITrajectoryObject TrajectoryObject { get; protected set; }

        public virtual string Title
        {
            get
            {
                if (title == null)
                {
                    var key = "name_" + tag;
                    var localized = Localization.Localize(key, "name");
                    title = localized == key ? name : localized;
                }
                return title;
            }
        }

        public virtual string ShortTitle
        {
            get { return Title; }
        }

        public virtual string Comment
        {
            get { return comment; }
        }

        public virtual IList<string> Search
        {
            get
            {
                if (search == null)
                    search = new List<string> { Title };
                return search;
            }
        }

        public virtual Texture Icon
        {
            get { return null; }
        }

        public virtual string AnalyticsTag
        {
            get { return tag; }
        }

        public virtual double fakeDistance
        {
            get { return 1e+12; }
        }

        public virtual double targetFov
        {
            get { return 60.0; }
        }

        public virtual double TargetFov(Vector3D from, double JD)
        {
            return targetFov;
        }

        public virtual double SurfaceRadius
        {
            get { return 0; }
        }

        /// <summary>
        /// Where the object stands at JD, less zeroPoint (a point from the Sun).
        /// </summary>
        public virtual Vector3D GetPosition(double JD, Vector3D zeroPoint)
        {
            return SkyUtils.RaDecToWorld(ra, dec) * fakeDistance;
        }

        /// <summary>
        /// Keeps the positions and directions of JD for the navigator's observer.
        /// </summary>
        public virtual void Update(double JD, INavigator navigator)
        {
            var center = navigator.Center(JD);
            position = GetPosition(JD, center);
            realPosition = position + center;
            directionFromEarth = position.normalized;
            direction = GetDirection(navigator.Position(JD));
        }

        public virtual Vector3D GetDirection(Vector3D from)
        {
            return (position - from).normalized;
        }

        public virtual Vector3D GetDirection(IViewer viewer)
        {
            return GetDirection(viewer.Position);
        }

        public virtual float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            return magnitude;
        }

        /// <summary>
        /// Right ascension in hours seen from the point from.
        /// </summary>
        public double GetRa(Vector3D from)
        {
            return SkyUtils.WorldToRaDec(GetDirection(from)).x;
        }

        public double GetDec(Vector3D from)
        {
            return SkyUtils.WorldToRaDec(GetDirection(from)).y;
        }

        Vector3D TopocentricDirection(double JD, INavigator navigator)
        {
            return GetPosition(JD, navigator.Center(JD)) - navigator.Position(JD);
        }

        /// <summary>
        /// Degrees above the observer's horizon at JD, without refraction.
        /// </summary>
        public double GetAltitude(double JD, INavigator navigator)
        {
            return SkyUtils.Altitude(TopocentricDirection(JD, navigator), navigator.Up(JD));
        }

        /// <summary>
        /// Degrees from the north towards the east.
        /// </summary>
        public double GetAzimuth(double JD, INavigator navigator)
        {
            var p = QuaternionD.Inverse(navigator.LookRotation(JD)) * TopocentricDirection(JD, navigator);
            return MathEx.Remainder(Math.Atan2(p.x, p.z) * MathEx.rad2deg, 360);
        }

        /// <summary>
        /// Longitude, in degrees, of the point of the observer's planet under the object at JD.
        /// </summary>
        public double GetLongitude(double JD, INavigator navigator)
        {
            var p = QuaternionD.Inverse(navigator.PlanetLocalRotation(JD)) * GetPosition(JD, navigator.Center(JD));
            return Math.Atan2(p.z, p.x) * MathEx.rad2deg;
        }

        /// <summary>
        /// Degrees to add to the altitude so that it is zero when the object touches the horizon.
        /// </summary>
        public virtual double GetRiseSetCorrection(double JD, INavigator navigator)
        {
            return 0;
        }

        public double GetCorrectedAltitude(double JD, INavigator navigator)
        {
            return GetAltitude(JD, navigator) + GetRiseSetCorrection(JD, navigator);
        }

        /// <summary>
        /// The angle Sun - object - observer, in radians.
        /// </summary>
        public double UnsignedPhaseAngle(SkyObject sun)
        {
            return Vector3D.Angle(sun.position - position, SkyCoreBase.NavigatorPosition - position);
        }

        /// <summary>
        /// The lit part of the disc seen under a phase angle (radians): 1 at 0, 0 at pi.
        /// </summary>
        public static double IlluminatedFraction(double phaseAngle)
        {
            return (1 + Math.Cos(phaseAngle)) / 2;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
