using System.Collections.Generic;
using Evrerel.Astronomy;
using Zeptomoby.OrbitTools;

namespace Evrerel.Sky
{
    /// <summary>
    /// An Earth satellite moved by its two-line element set; the id is its NORAD catalogue number.
    /// </summary>
    public class Satellite : SolarObject
    {
        public List<SatellitesCategory> categories = new List<SatellitesCategory>();

        public Satellite(int noradId, string name, string tle1, string tle2)
            : base(noradId, SkyObjectType.Satellite, name, CreateBaseObject(name, tle1, tle2), false)
        {
        }

        /// <summary>
        /// The orbit around the Earth from the element set; a malformed set throws.
        /// </summary>
        static BaseSolarObject CreateBaseObject(string name, string tle1, string tle2)
        {
            var bodyMath = new SatelliteBodyMath(new Orbit(new Tle(name, tle1, tle2)));
            // 50 m: the size the surfaces scale the model and point to.
            return new BaseSolarObject(name, bodyMath, Objects.earth.baseObject, 0.05);
        }

        /// <summary>
        /// The NORAD catalogue number, columns 3-7 of the second line.
        /// </summary>
        public static int GetNoradID(string tle2)
        {
            return int.Parse(tle2.Substring(2, 5));
        }

        public static string GetLocalizedName(string name, int id)
        {
            var key = "name_" + id;
            var localized = Localization.Localize(key, "name");
            return localized == key ? name : localized;
        }

        /// <summary>
        /// A newer element set replaces the orbit; the name may change with it.
        /// </summary>
        public void UpdateData(string name, string tle1, string tle2)
        {
            baseObject = CreateBaseObject(name, tle1, tle2);
            this.name = name;
            title = null;
            search = null;
        }

        public float PixelSize { get; set; }

        public bool IsActive { get; set; }

        public override double SurfaceRadius
        {
            get { return baseObject.Radius; }
        }

        /// <summary>
        /// False before the element set's valid time (a year before its epoch).
        /// </summary>
        public bool IsValidTime
        {
            get { return baseObject.orbits[0].bodyMath.Validate(TimeManager.Instance.JD); }
        }

        public override string tag
        {
            get { return id.ToString(); }
        }

        public override string GetFiguresKind()
        {
            return "satellite";
        }

        public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            var satMath = baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath;
            if (key == "LAT")
                return FormatUtils.FormatLonLat(UnityEngine.Mathf.Rad2Deg * satMath.GetCoordGeo(JD).Latitude, "N", "S", 3);
            if (key == "LON")
                return FormatUtils.FormatLonLat(UnityEngine.Mathf.Rad2Deg * satMath.GetCoordGeo(JD).Longitude, "E", "W", 3);
            if (key == "ELEV")
                return FormatUtils.FormatKM(satMath.GetCoordGeo(JD).Altitude);
            if (key == "ELEV_IMP")
                return FormatUtils.FormatMI(satMath.GetCoordGeo(JD).Altitude);
            if (key == "PERIOD")
                return FormatUtils.FormatPeriod(baseObject.OrbitByJD(JD).orbit.OrbitPeriod(JD));
            return base.GetValueForKey(key, JD, sun, navigator);
        }
    }
}
