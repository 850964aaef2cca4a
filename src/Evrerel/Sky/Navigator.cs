using System;
using Evrerel.LocationService;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    /// <summary>
    /// The observer: a place on the Earth's surface.
    /// </summary>
    public class Observer
    {
        public Location CurrentLocation { get; set; }
    }

    /// <summary>
    /// The observer on the Earth at the JD of the time manager. Center is the Earth's centre seen
    /// from the Sun, Position the observer seen from the Earth's centre; the planet turns under the
    /// observer by the Earth's rotation model, whose body frame has longitude 0 on +x and the north
    /// pole on +y.
    /// </summary>
    public class Navigator : INavigator
    {
        /// <summary>
        /// The Earth's ellipsoid (WGS 84): equatorial radius in km and the square of its
        /// eccentricity.
        /// </summary>
        const double EquatorialRadius = 6378.137;
        const double E2 = 0.00669437999014;

        readonly Observer observer = new Observer { CurrentLocation = new Location(0, 0, 0, Location.Type.Default) };

        public Observer GetObserver()
        {
            return observer;
        }

        public double JD
        {
            get { return TimeManager.Instance.JD; }
        }

        public SolarObject Sun
        {
            get { return Objects.sun; }
        }

        public Vector3D Center(double JD)
        {
            return Objects.earth.baseObject.GetPosition(JD, Vector3D.zero);
        }

        public QuaternionD PlanetLocalRotation(double JD)
        {
            return Objects.earth.baseObject.GetLocalRotation(JD);
        }

        public Vector3D Position(double JD)
        {
            var location = observer.CurrentLocation;
            double lat = location.Latitude * MathEx.deg2rad;
            double n = EquatorialRadius / Math.Sqrt(1 - E2 * Math.Sin(lat) * Math.Sin(lat));
            double h = location.Altitude * 0.001;
            var p = MathEx.LonLatDegToDecart(location.Longitude, 0) * ((n + h) * Math.Cos(lat));
            p.y = (n * (1 - E2) + h) * Math.Sin(lat);
            return PlanetLocalRotation(JD) * (p * 0.0001569612305760477);
        }

        public Vector3D Position()
        {
            return Position(JD);
        }

        /// <summary>
        /// The zenith: the normal of the Earth's ellipsoid at the observer's geodetic latitude.
        /// </summary>
        public Vector3D Up(double JD)
        {
            var location = observer.CurrentLocation;
            return PlanetLocalRotation(JD) * MathEx.LonLatDegToDecart(location.Longitude, location.Latitude);
        }

        public Vector3D Up()
        {
            return Up(JD);
        }

        /// <summary>
        /// The direction of the celestial north pole.
        /// </summary>
        public Vector3D NorthPolePosition()
        {
            return PlanetLocalRotation(JD) * Vector3D.up;
        }

        /// <summary>
        /// North along the horizon.
        /// </summary>
        public Vector3D Forward(double JD)
        {
            var up = Up(JD);
            var pole = PlanetLocalRotation(JD) * Vector3D.up;
            return (pole - up * Vector3D.Dot(pole, up)).normalized;
        }

        public QuaternionD LookRotation(double JD)
        {
            return QuaternionD.LookRotation(Forward(JD), Up(JD));
        }

        public QuaternionD LookRotation()
        {
            return LookRotation(JD);
        }
    }
}
