/*
 * Sky object that wraps a satellite and presents it as its own category. Position, trajectory and
 * orbit data come from the wrapped satellite. Title, search terms, comment and figure kind use
 * this category's own localization keys. Directions go through a cache keyed by viewer and frame
 * count. The base object is re-read from the satellite whenever the satellite collection signals a
 * refresh. The fake flag changes only the figure kind name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.MathLib;

public class OrbitalReflector : UFOSolarObject {
	private const string CategoryName = "OrbitalReflector";
	private Satellite _satellite;
	private bool _isFake;
	private CacheEx<IViewer,int,Vector3D> _directionCached;

	public OrbitalReflector(Satellite baseSatellite, bool isFake) : base(baseSatellite.id, CategoryName, baseSatellite.baseObject) {
        UnityEngine.Debug.LogError("OrbitalReflector.constructor");
		_satellite = baseSatellite;
		_isFake = isFake;
		this.name = CategoryName;
		// The factory ignores the frame key and computes the direction from the viewer's position.
		// GetDirection supplies Time.frameCount as that key.
		_directionCached = new CacheEx<IViewer,int,Vector3D>((x, f) => { return GetDirection(x.Position); });
		// Keeps baseObject in step with the satellite after collection refreshes.
		SatellitesCollection.RefreshNeeded += this.RefreshCategory;
	}

	void RefreshCategory(string name,bool result) {
		// Both arguments are ignored, and only the satellite's current base object is copied.
		this.baseObject = _satellite.baseObject;
	}

	public double SurfaceRadius {
		get {
			return 0.0001;
		}
	}

	public override double TargetFov(Vector3D from, double JD) {
		const double flareAngle = 1.5;
		// Ratio of the longer screen side to the shorter, never below 1. For example, 1920x1080
		// gives about 1.78.
		double ellipseKoef = System.Math.Max(UnityEngine.Screen.width, UnityEngine.Screen.height) / (double)System.Math.Min(UnityEngine.Screen.width, UnityEngine.Screen.height);
		// Field of view in degrees: twice the angle subtended by flareAngle*ratio*SurfaceRadius at
		// the given distance. For example, ratio 1 and distance 0.00015 give 2*atan(1), which is
		// 90 degrees.
		double result = 2 * System.Math.Atan2(flareAngle * ellipseKoef * SurfaceRadius, Vector3D.Distance(position, from)) * (180.0 / System.Math.PI);
		return result;
	}

	public float PixelSize {
		get {
			// Adds three unrounded pixel-scale units to the satellite's own pixel size.
			return _satellite.PixelSize + Utils.NotRoundedPixelScale(1) * 3f;
		}
	}

	public override Vector3D GetPosition(double JD, Vector3D zeroPoint) {
		return _satellite.GetPosition(JD, zeroPoint);
	}

	public override Vector3D GetDirection (IViewer viewer) {
		return _directionCached.CachedData(viewer, UnityEngine.Time.frameCount);
	}

	public override ITrajectoryObject TrajectoryObject {
		get {
			return _satellite.TrajectoryObject;
		}
	}

	public override string Title {
		get {
			// Localized on first use and stored in title after that.
			return title ?? (title = Localization.Localize("name_OrbitalReflector", "name"));
		}
	}

	public override string tag {
		get {
			return CategoryName;
		}
	}

	public override IList<string> Search {
		get {
			// Search terms are built once and reused. They include the plain ID and the same ID
			// prefixed with "NORAD ID".
			if (search != null) {
				return search;
			}
			search = new List<string> {
				Title,
				Localization.Localize(String.Format("shortname_{0}", CategoryName), "name"),
				Localization.Localize(String.Format("name_{0}", CategoryName), "name"),
				id.ToString(),
				String.Format("NORAD ID {0}", id),
				Localization.Localize("SATELLITE"),
			};
			return search;
		}
	}

	public override string Comment {
		get {
			return Localization.Localize(String.Format("MISSION_TYPE_TAG_VALUE_{0}", CategoryName), "info");
		}
	}

	public override string GetFiguresKind() {
		return CategoryName + (_isFake ? "Fake" : String.Empty);
	}

	public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator) {
		if (key == "RA") {
			return FormatUtils.HourToString(this.GetRa(navigator.Position(JD)));
		}
		if (key == "DEC") {
			return FormatUtils.DegreeToString(GetDec(navigator.Position(JD)), true);
		}
		if (key == "AZM") {
			return FormatUtils.DegreeToString(this.GetAzimuth(JD, navigator), true);
		}
		if (key == "ALT") {
			return FormatUtils.DegreeToString(this.GetAltitude(JD, navigator), true);
		}
		if (key == "LAT") {
			// LAT, LON, ELEV and ELEV_IMP read geodetic coordinates from the satellite body math
			// of the orbit valid at JD. Latitude and longitude are converted from radians to
			// degrees.
			var satMath = this.baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath;
			return FormatUtils.FormatLonLat(UnityEngine.Mathf.Rad2Deg * satMath.GetCoordGeo(JD).Latitude, "N", "S", 3);
		}
		if (key == "LON") {
			var satMath = this.baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath;
			return FormatUtils.FormatLonLat(UnityEngine.Mathf.Rad2Deg * satMath.GetCoordGeo(JD).Longitude, "E", "W", 3);
		}
		if (key == "ELEV") {
			var satMath = this.baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath;
			return FormatUtils.FormatKM(satMath.GetCoordGeo(JD).Altitude);
		}
		if (key == "ELEV_IMP") {
			var satMath = this.baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath;
			return FormatUtils.FormatMI(satMath.GetCoordGeo(JD).Altitude);
		}
		if (key == "PERIOD") {
			return FormatUtils.FormatPeriod(this.baseObject.OrbitByJD(JD).orbit.OrbitPeriod(JD));
		}
		// Any other key falls back to a localized info string named key +
		// "_TAG_VALUE_OrbitalReflector". If localization returns that name unchanged, there is no
		// value and null is returned.
		var infoKey = key + "_TAG_VALUE_" + this.tag;
		var localized = Localization.Localize(infoKey, "info");
		if (infoKey != localized) {
			return localized;
		}
		return null;
	}
}
