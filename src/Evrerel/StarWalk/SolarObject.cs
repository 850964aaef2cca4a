/*
 * Wraps a BaseSolarObject orbital model as a sky object and adds display sizing, visibility tests,
 * trajectory sampling, magnitude estimates and localized info strings. Every constructor ends in
 * the (name, baseObject, isMoon) constructor, which sets default flags that the planet and
 * elliptical constructors then overwrite from their source data. Position, directions, surface
 * radius, pixel size and fast visibility are read through cache objects built from lambdas over
 * this instance. Many members read global state from SkyCore, States and Screen, so results depend
 * on the current navigator, camera and screen size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets;

namespace Evrerel.StarWalk
{
	public class SolarObject : SkyObject, IInfoObject, ITrajectoryObject
	{
		public BaseSolarObject baseObject;
		
		/// <summary>
		/// Wraps the planet's id, name and radius in a new BaseSolarObject of type Planet, then
		/// copies its flags over the defaults.
		/// </summary>
		public SolarObject(PlanetObject planet, BaseSolarObject parent, IBodyMath objectMath, bool isMoon)
			: this(planet.name, new BaseSolarObject(SkyObjectType.Planet, planet.id, planet.name, objectMath, parent, planet.radius, 0), isMoon)
		{
			IsSelectable = planet.selectable;
			HasBump = planet.hasBump;
			HasCloud = planet.hasCloud;
			HasMissions = planet.hasMissions;
		}

		/// <summary>
		/// The given parent becomes this object's baseObject directly, and only the name is taken
		/// from the elliptical object.
		/// </summary>
		public SolarObject(EllipticalObject elliptical, BaseSolarObject parent, bool isMoon)
			: this(elliptical.name, parent, isMoon)
		{
			IsSelectable = true;
			HasBump = elliptical.hasBump;
			HasCloud = false;
		}

		public SolarObject(SkyObjectType type, int number, string name, BaseSolarObject parent, IBodyMath objectMath,
		                   double radius, bool isMoon)
			: this(name, new BaseSolarObject(type, number, name, objectMath, parent, radius, 0), isMoon)
		{
		}

		/// <summary>
		/// Stays 1 for ordinary bodies. It becomes 10 for the names "Sun" and "Moon", which
		/// switches SurfaceRadius to the enlarged blend and makes SurfaceRadiusAtMaximalZoom return
		/// the raw radius.
		/// </summary>
		private float fakeSizeFactor = 1f;
		/// <summary>
		/// When false, PixelSize is 0 and IsFastVisible is false, so IsVisible also fails outside
		/// info mode.
		/// </summary>
		public bool canBeShown = true;

		public SolarObject(string name, BaseSolarObject baseObject, bool isMoon)
		{
			this.baseObject = baseObject;
			this.name = name;
			HasBump = false; // по умолчанию всем выключаем, потом проставиться как включенные
			HasCloud = false;
			IsMoon = isMoon;
			HasMissions = false;
			IsSelectable = true;
			if (name == "Sun" || name == "Moon") {
				fakeSizeFactor = 10;  
			}
			// type reads baseObject.type, so this must follow the baseObject assignment. A planet
			// that is not a moon gets 10 times NotRoundedPixelScale, and any other object gets 4
			// times.
			MaxDefaultSize = (type == SkyObjectType.Planet && !IsMoon ? 10 : 4) * Utils.NotRoundedPixelScale();
			
		}
		
		public bool IsSelectable { get; private set; }
		public bool HasBump { get; private set; }
		public bool HasCloud { get; private set; }
		public bool HasMissions { get; private set; } // есть любые миссии
		
		/// <summary>
		/// Comes from baseObject.number, and assignments are ignored.
		/// </summary>
		public override int id {
			get {
				return baseObject.number;
			}
			set {
				;
			}
		}
		
		/// <summary>
		/// ra and dec are recomputed from the cached position on every read, and assignments are
		/// ignored.
		/// </summary>
		public override float ra {
			get {
				return SkyUtils.WorldToRaDec(position).x;
			}
			set { ; }
		}
		
		public override float dec {
			get {
				return SkyUtils.WorldToRaDec(position).y;
			}
			set { ; }
		}
		
		private string _tag;
		/// <summary>
		/// Built once from name with "/" replaced by "_". It then keys localization lookups and the
		/// Sun and Moon checks.
		/// </summary>
		public override string tag {
			get {
				if (_tag == null) {
					_tag = name.Replace("/", "_");
				}
				return _tag;
			}
		}

		/// <summary>
		/// Position from baseObject at the navigator's current state.
		/// </summary>
		private readonly CacheJD<SolarObject, Vector3D> _positionCache = new CacheJD<SolarObject, Vector3D>(x => x.baseObject.GetPosition(SkyCore.navigator));

		public override Vector3D position {
			get {
				return _positionCache.CachedData(this);
			}
		}

		/// <summary>
		/// Unit vector from the navigator's observer position to the body.
		/// </summary>
		private readonly CacheJD<SolarObject, Vector3D> _directionFromEarthCache = new CacheJD<SolarObject, Vector3D>(x => (x.position - SkyCore.navigator.GetObserverPosition()).normalized);

		public override Vector3D directionFromEarth {
			get {
				return _directionFromEarthCache.CachedData(this);
			}
		}
		
		/// <summary>
		/// Unlike directionFromEarth, this is measured from the viewer camera position.
		/// </summary>
		private readonly CacheFrameJD<SolarObject, Vector3D> _directionCache = new CacheFrameJD<SolarObject, Vector3D>(x => (x.position - SkyCore.skyViewer.ObserverCameraPosition).normalized);

		public override Vector3D direction {
			get {
				return _directionCache.CachedData(this);
			}
		}
		
		public override Vector3D GetPosition(Navigator navigator)
		{
			return baseObject.GetPosition(navigator);
		}

		protected override double GetRiseSetCorrection()
		{
			return baseObject.GetRiseSetCorrection();
		}
		
		/// <summary>
		/// Enlarged bodies return the radius as it is, even 0. Others substitute 1 for a radius
		/// that is not positive.
		/// </summary>
		public double SurfaceRadiusAtMaximalZoom
		{
			get {
					if (fakeSizeFactor > 1) {
						return baseObject.Radius;
					}
					
				return baseObject.Radius > 0 ? baseObject.Radius : 1;
			}
		}

		/// <summary>
		/// Planets with fakeSizeFactor 1, and every planet in info mode, use the true radius. Other
		/// planets blend between the radius enlarged by fakeSizeFactor and a fixed on-screen share.
		/// rr1 is radius over half-view width at the camera distance with the current tangent. rr2
		/// is the same at the observer distance with the maximum FOV.
		/// </summary>
		private readonly CacheFrame<SolarObject, double> _surfaceRadiusCache = new CacheFrame<SolarObject, double>(x =>
		{
			if (x.type == SkyObjectType.Planet)
			{
				if (x.fakeSizeFactor == 1 || States.isInfoMode) {
					return x.baseObject.Radius;
				}
				
				double d1 = Vector3D.Distance(x.position, SkyCore.skyViewer.ObserverCameraPosition);
				double d2 = Vector3D.Distance(x.position, SkyCore.navigator.GetObserverPosition());
				double t1 = SkyCore.skyViewer.UniversalTan;
				double t2 = System.Math.Tan(SkyViewerScript.MaxFov / 2 * (System.Math.PI / 180));
				double k1 = t1 * d1;
				double k2 = t2 * d2;
				double r = x.baseObject.Radius;
				double rr1 = r / k1;
				double rr2 = r / k2;

				// Equals 1.5 times the aspect ratio. For example, 1920x1080 gives about 2.667, so
				// fakeObjectAngle is about 0.375.
				double newFactor = 1.5 * System.Math.Max(Screen.width, Screen.height) / System.Math.Min(Screen.width, Screen.height);

				// это очень грубо...
				double fakeObjectAngle = 1 / newFactor;
				// t measures how far rr1 has moved from rr2 toward fakeObjectAngle, and it is used
				// without clamping.
				double t = (rr1 - rr2) / (fakeObjectAngle - rr2);
				// At t = 0 this gives rr2 times fakeSizeFactor, and at t = 1 it gives
				// fakeObjectAngle.
				rr1 = rr2 * x.fakeSizeFactor * (1 - t) + fakeObjectAngle * t;

				// Converts back to a world radius and never returns less than the true radius.
				return System.Math.Max(x.baseObject.Radius, rr1 * d1 * t1);
			}
			return x.SurfaceRadiusAtMaximalZoom;
		});

		public override double SurfaceRadius {
			get {
				return _surfaceRadiusCache.CachedData(this);
			}
		}

		/// <summary>
		///     Максимальный размер объекта, используемый, когда
		///     появляется не хватает, чтобы применить основного алгоритма(<see cref="SurfaceRadiusAtMaximalZoom">SurfaceRadiusAtZoom</see>).
		/// </summary>
		public float MaxDefaultSize { get; protected set; }

		public static double MaxCometTailDistance => 23455.0;

		/// <summary>
		/// Pixel size of SurfaceRadius at the camera distance. When it falls below MaxDefaultSize,
		/// planets that are not moons, comets within MaxCometTailDistance of the Sun, and the
		/// tracked object are raised to MaxDefaultSize. Everything else fades in by viewer Scale.
		/// </summary>
		protected readonly CacheFrame<SolarObject, float> _pixelSizeCache = new CacheFrame<SolarObject, float>(x =>
		{
			if (!x.canBeShown)
				return 0;
			var d = Vector3D.Distance(x.position, SkyCore.skyViewer.ObserverCameraPosition);
			var pixSize = SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, x.SurfaceRadius, d);
			if (pixSize >= x.MaxDefaultSize) {
				return pixSize;
			}
			// для Земли, больших объектов
			if (x.type == SkyObjectType.Planet && !x.IsMoon) {
				return x.MaxDefaultSize;
			}
			if (x.type == SkyObjectType.Comet && Vector3D.Distance(x.position,SkyCore.navigator.Sun.position) < MaxCometTailDistance) {
				return x.MaxDefaultSize;
			}
			if (SkyCore.skyViewer.GetTrackedObject == x)
				return x.MaxDefaultSize;
			// A Scale of 0.1 or less gives 0, 0.15 gives half, and 0.2 or more gives the full
			// MaxDefaultSize.
			return Mathf.Clamp01(SkyCore.skyViewer.Scale * 10 - 1) * x.MaxDefaultSize;
		});

		public virtual float PixelSize
		{
			get {
				return _pixelSizeCache.CachedData(this);
			}
		}

		/// <summary>
		///     Проверяет, есть ли смысл отрисовывать орбиту для данного
		///     объекта, в зависимости от текущего минимального размера
		///     (позволяет большим планетам показывать орбиту раньше, позволяет
		///     уменьшить яркость мелко видимых орбит).
		/// </summary>
		/// <value>
		///     true, если орбиту нужно показывать, иначе-false.
		/// </value>
		private bool IsOrbitVisible
		{
			get
			{
				// Uses orbit size at the observer distance, not the camera distance.
				double d = Vector3D.Distance(position, SkyCore.navigator.GetObserverPosition());
				float pixSize = SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, baseObject.OrbitSize, d);
				return pixSize > MaxDefaultSize;
			}
		}

		/// <summary>
		/// Objects that are not moons only need their direction inside the viewer's UniversalDot
		/// cone. Moons also need the viewer's full test and a visible orbit, so a moon stays hidden
		/// until its orbit spans more than MaxDefaultSize pixels.
		/// </summary>
		private readonly CacheFrame<SolarObject, bool> _isFastVisibleCache = new CacheFrame<SolarObject, bool>(x =>
		{
			if (!x.canBeShown)
				return false;
			return !x.IsMoon ?
				Vector3D.Dot(SkyCore.skyViewer.ObserverDirection, x.direction) >= SkyCore.skyViewer.UniversalDot : SkyCore.skyViewer.IsVisible(x.direction, x.PixelSize) && x.IsOrbitVisible;
		});
		
		public bool IsFastVisible
		{
			get
			{
				return _isFastVisibleCache.CachedData(this);
			}
		}
		
		public virtual bool IsVisible
		{
			get
			{
				// The object shown in info mode always counts as visible. Otherwise it needs a
				// positive PixelSize and must pass the viewer test, because && binds tighter than
				// ||.
				return (States.isInfoMode && SkyCore.infoCamera.skyObject == this) || PixelSize > 0 && SkyCore.skyViewer.IsVisible(direction, PixelSize);
			}
		}

		/// <summary>
		/// During info mode the current info object fades in with flyProgress and the previous one
		/// fades out with 1 - flyProgress. Outside info mode the current object is opaque, the
		/// previous one uses infoFade, and so do all others.
		/// </summary>
		public virtual float InfoAnimationAlpha
		{
			get
			{
				if (SkyCore.infoCamera.skyObject == this)
					return !States.isInfoMode ? 1 : States.flyProgress;
				if (SkyCore.infoCamera.prevSkyObject == this)
					return !States.isInfoMode ? SolarScript.infoFade : 1 - States.flyProgress;
				return SolarScript.infoFade;
			}
		}

		/// <summary>
		/// True only for a MissionSolarObject whose base is a BaseLandingMissionObject and whose
		/// parent is this body's baseObject.
		/// </summary>
		public bool HasLandingMission(SkyObject skyObject)
		{
			var missionObject = skyObject as MissionSolarObject;
			return missionObject != null
				&& baseObject == missionObject.baseObject.parent
				&& missionObject.baseObject as BaseLandingMissionObject != null;
		}

		/// <summary>
		/// Computes the shift once for the navigator's current JD. The ref overload lets callers
		/// that sample many JDs reuse one shift.
		/// </summary>
		public Vector3D TrajectoryPosition(double JD, bool fixParents) {
			Vector3D shift = TrajectoryShift(fixParents);
			return TrajectoryPosition(JD, fixParents, ref shift);
		}

		/// <summary>
		/// With fixParents the parent's motion is left out, so the path stays relative to the
		/// parent, and the shift carries the parent's current position instead.
		/// </summary>
		public Vector3D TrajectoryPosition(double JD, bool fixParents, ref Vector3D shift) {
			Vector3D pos = baseObject.GetEclipticPosition(JD);
			if (!fixParents && baseObject.parent != null) {
				pos += baseObject.parent.GetHeliocentricEclipticPosition(JD);
			}
			return pos - shift;
		}

		public Vector3D TrajectoryShift(bool fixParents) {
			// The shift starts as the observer's heliocentric ecliptic position. With fixParents
			// it is made relative to where the parent is now.
			Vector3D shift = SkyCore.navigator.GetObserverHeliocentricEclipticPosition();
			if (fixParents && baseObject.parent != null) {
				shift -= baseObject.parent.GetHeliocentricEclipticPosition(SkyCore.navigator.JD);
			}
			return shift;
		}

		public double TrajectoryPeriod(bool fixParents)
		{	
			// Without fixParents the global period is used, and with fixParents the body's own
			// period around its parent.
			return !fixParents ? baseObject.GlobalPeriod() : baseObject.Period;
		}
		
		public virtual double TrajectoryJD()
		{
			return SkyCore.navigator.JD;
		}

		public override SkyObjectType type {
			get {
				return baseObject.type;
			}
		}

		public bool IsMoon { get; private set; }

		/// <summary>
		/// Result is in degrees. Moons frame their parent's radius, so baseObject.parent must exist
		/// for a moon. For example, a 16:9 screen widens the radius by 2.667 before computing
		/// 2·atan(radius / distance).
		/// </summary>
		public override double TargetFov {
			get {
				var realRadiusKm = !IsMoon ? SurfaceRadiusAtMaximalZoom : baseObject.parent.Radius;
				const double xTol = 1.5;
				double realRadius = xTol * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height) * realRadiusKm;
				return 2 * Math.Atan2(realRadius, Vector3D.Distance(position, SkyCore.navigator.GetObserverPosition())) * (180 / Math.PI);
			}
		}

		/// <summary>
		/// Any type other than comet, dwarf or asteroid maps to "Planets".
		/// </summary>
		public string TypeIdentifier {
			get {
				switch (baseObject.type) {
					case SkyObjectType.Comet:
						return "Comets";
					case SkyObjectType.Dwarf:
						return "Dwarfs";
					case SkyObjectType.Asteroid:
						return "Asteroids";
				}
				return "Planets";
			}
		 }
		
		public string[] GetFactsIdentifiers()
		{
			return new string[] { tag, TypeIdentifier };
		}
		
		public string GetFiguresKind()
		{
			if (tag == "Sun") {
				return "sun";
			}
			if (tag == "Moon") {
				return "moon";
			}
			return (baseObject.type == SkyObjectType.Planet) ? "planet" : "sso";
		}

		/// <summary>
		/// A localized entry under key_TAG_VALUE_tag wins. Localize returning the key unchanged is
		/// treated as a missing entry. Otherwise the value is computed for known keys, and unknown
		/// keys return null.
		/// </summary>
		public string GetValueForKey(string key) {
			var l_key = key + "_TAG_VALUE_" + tag;
			var loc = Localization.Localize(l_key, "info");
			if (l_key != loc) {
				return loc;
			}
			if (key == "RA") {
				return FormatUtils.HourToString(ra);
			}
			if (key == "DEC") {
				return FormatUtils.DegreeToString(dec);
			}
			if (key == "AZM") {
				return FormatUtils.DegreeToString(azm);
			}
			if (key == "ALT") {
				return FormatUtils.DegreeToString(alt);
			}
			if (key == "RISE") {
				return FormatUtils.FormatTime(GetRiseTime(SkyCore.navigator));
			}
			if (key == "SET") {
				return FormatUtils.FormatTime(GetSetTime(SkyCore.navigator, 0));
			}
			if (key == "DISTANCE_FROM_SUN") {
				// Distances are divided by 23455.0 before output, and the Sun itself shows "-".
				return name != "Sun" ?
				(Vector3D.Distance(baseObject.GetPosition(SkyCore.navigator), SkyCore.navigator.Sun.position) / 23455.0).ToString() :
				"-";
			}
			if (key == "DISTANCE_FROM_EARTH") {
				double distance = Vector3D.Distance(baseObject.GetPosition(SkyCore.navigator), SkyCore.navigator.GetObserverPosition()) / 23455.0;
				return FormatUtils.FormatDistanceAU(distance);
			}
			if (key == "VISUAL_MAGNITUDE") {
				var mag = magnitude;
				// An infinite magnitude, as from zero albedo in GetDefaultMagnitude, shows as "-".
				return float.IsInfinity(mag) ? "-" : FormatUtils.FormatValue(mag);
			}
			if (key == "APPARENT_DIAMETER") {
				// For Saturn, the spheroid diameter is shown first and the ring-inclusive diameter
				// follows in parentheses.
				if (name == "Saturn") {
					return FormatUtils.DegreeToString(2 * baseObject.SpheroidAngularSize * Mathf.Rad2Deg, false) + " (" + Localization.Localize("with_rings") + ": " + FormatUtils.DegreeToString(2 * baseObject.AngularSize * Mathf.Rad2Deg, false) + ")";
				}
				return baseObject.AngularSize != 0 ? FormatUtils.DegreeToString(2 * baseObject.AngularSize * Mathf.Rad2Deg, false) : "-";
			}
			if (key == "ALBEDO") {
				return baseObject.Albedo != 0 ? FormatUtils.FormatValue(baseObject.Albedo) : "-";
			}
			if (key == "RADIUS") {
				// A zero value shows as "-". Otherwise the radius is multiplied by 6400 before
				// FormatKM.
				return baseObject.Radius != 0 ? FormatUtils.FormatKM(baseObject.Radius * 6400) : "-";
			}
			if (key == "PERIOD") {
				// Days divided by 365.25 give years.
				return FormatUtils.FormatYears(baseObject.Period / 365.25);
			}
			return null;
		}

		public string galleryTag {
			get {
				return tag; 
			}
		}
		public bool Allowed3D {
			get {
				return true;
			}
		}
		public bool AtlasAvailability {
			get {
				var res = tag == "Venus" ||  tag == "Moon" || tag == "Mars";
				return res;
			}
		}
		
		public List<string> Missions
		{
			get
			{
				// Returns null rather than an empty list when the body has no missions. Otherwise
				// each call returns a new list.
				if (!HasMissions)
					return null;
				var res = new List<string>(ObjectsDB.MissionsTags(this));
				return res;
			}
		}

		// не очень нравится такая реализация... крит. объектов много, плохо расширяется чуть, ну да ладно
		public override string Title
		{
			get
			{
				// Resolved once: the localized "name_" + tag entry if one exists, otherwise
				// baseObject.Name.
				if (title == null) {
					var loc_name = "name_" + tag;
					var loc = Localization.Localize(loc_name, "name");
					if (loc_name != loc) {
						title = loc;
					} else {
						title = baseObject.Name;
					}
				}
				return title;
			}
		}

		public override string Comment
		{
			get {
				// Only planets other than Pluto look up a synonym. A missing entry leaves comment
				// null, so the lookup repeats on every read.
				if (comment == null && type == SkyObjectType.Planet && name != "Pluto") {
					var loc_name = "syn_" + tag;
					var loc = Localization.Localize(loc_name, "name");
					comment = loc_name != loc ? loc : null;
				}
				return comment;
			}
		}

		public override IList<string> Search {
			get {
				// Built once from Title and, when present, Comment, so later changes to either are
				// not reflected.
				if (search == null) {
					search = new List<string>();
					search.Add(Title);
					var comm = Comment;
					if (comm != null) {
						search.Add(comm);						
					}
				}
				return search;
			}
		}

		public override Texture Icon {
			get {
				// Adds the "@2x" suffix at pixel scale 2 or more. Asteroids and dwarfs fall back
				// to a generic image when no named one exists, comets always use the generic
				// image, and other types return null.
				var suffix = Utils.PixelScale() >= 2 ? "@2x" : string.Empty;
				if (baseObject.type == SkyObjectType.Planet) {
					return Resources.Load("Textures/Interface/Search/Planets/" + baseObject.Name + suffix) as Texture;
				}
				if (baseObject.type == SkyObjectType.Asteroid) {
					var nasaImage = Resources.Load("Textures/Interface/Search/Asteroids/" + baseObject.Name + suffix) as Texture;
					if (nasaImage == null) {
						nasaImage = Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + suffix) as Texture;
					}
					return nasaImage;
				}
				if (baseObject.type == SkyObjectType.Comet) {
					return Resources.Load("Textures/Interface/Search/Other/Comet" + suffix) as Texture;
				}
				if (baseObject.type == SkyObjectType.Dwarf) {
					var nasaImage = Resources.Load("Textures/Interface/Search/Dwarfs/" + baseObject.Name + suffix) as Texture;
					if (nasaImage == null) {
						nasaImage = Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + suffix) as Texture;
					}
					return nasaImage;
				}
				return null;
			}
		}
		
		public override float magnitude {
			get {
				if (type == SkyObjectType.Planet) {
					return GetPlanetMagnitude();
				}
				return GetDefaultMagnitude();
			}
			set {}
		}
		
		/// <summary>
		/// Chooses a formula by id. v0 = 5·log10(sun distance × observer distance), with both
		/// distances divided by 23455.0; for example, both at 23455 give v0 = 0. Ids without a case
		/// return 9.9.
		/// </summary>
		private float GetPlanetMagnitude()
		{			
			var phaseAngleDegree = UnsignedPhaseAngle*Mathf.Rad2Deg;
			Vector3D observer = SkyCore.navigator.GetObserverPosition();
			Vector3D sun = SkyCore.navigator.Sun.position;
			double distance = Vector3D.Distance(position, observer)/23455.0;
			double cdistance = Vector3D.Distance(position, sun)/23455.0;
			double v0 = 5*Math.Log10(cdistance*distance);
			switch (id) {
				case 0:
					// This case uses only the observer distance and has no phase term.
					const double AT = 3600*180/Math.PI; // arc-seconds in one "radian"
					double Eau = distance/AT;
					return (float)(4.83 + 5*(Math.Log10(Eau)-1));
				case 1:
					// The phase term is a quadratic centered on 50 degrees.
					double t = phaseAngleDegree - 50;
					return (float) (1.16 + v0 + 0.02838*t + 0.0001023*t*t);
				case 2:
					return (float) (-4 + v0 + 0.01322*phaseAngleDegree + 0.0000004247*phaseAngleDegree*phaseAngleDegree*phaseAngleDegree);
				case 31:
					// Here the angle stays in radians, because it feeds Math.Cos and the phase
					// formula that divides by π.
					phaseAngleDegree = UnsignedPhaseAngle;
					const double radiusKM = 6400;
					var radius = baseObject.Radius;
					var cos_phi = Math.Cos(phaseAngleDegree);
					Vector3D obs = SkyCore.navigator.GetObserverHeliocentricEclipticPosition();
					double R = Vector3D.Distance(ref obs, ref sun) / 23455.0;
					var d2 = distance * distance;
					var R2 = cdistance * cdistance;
					var js2 = R * R;
					var r = Vector3D.Dot(position, obs);
					double phase_slope = 1.0; 
					// phase_slope stays 1 unless r exceeds js2.
					if (r > js2) {
						const double jupiter_r = 109;
						const double jupiter_r_kmet = jupiter_r * radiusKM / 23455.0;
						const double saturn_r_kmet = jupiter_r_kmet - radiusKM / 23455.0;
						var r_part = r / js2;
						var p_r_part_2 = jupiter_r_kmet - saturn_r_kmet * r_part - Math.Sqrt((1 - saturn_r_kmet/R)*(R2-r*r_part));
						// A value of at least radius gives an almost-zero slope. Between -radius
						// and radius the normalized value p gives 0.5 - (asin p + p·sqrt(1-p²))/π;
						// for example, p = 0 gives 0.5, p = 1 gives 0, and p = -1 gives 1.
						if (p_r_part_2 >= radius)
							phase_slope = 0.000000001;
						else if (p_r_part_2 > -radius) {
							p_r_part_2 /= radius;
							phase_slope = 0.5 - (Math.Asin(p_r_part_2) + p_r_part_2*Math.Sqrt(1-p_r_part_2*p_r_part_2))/Math.PI;
						}
					}
					var sin_phi = Math.Sqrt(1 - cos_phi*cos_phi);
					// phase is 1 at angle 0 and 0 at π.
					var phase = (1 - phaseAngleDegree/Math.PI)*cos_phi + sin_phi/Math.PI;
					
					var rho_kmet = radius / 23455.0;
					var a_sqr_rho = 0.136 * rho_kmet * rho_kmet;
					var flux_sun = 2 * a_sqr_rho * phase / (3 *d2 * R2) * phase_slope;
					return (float)(-26.73 - 2.5 * Math.Log10(flux_sun));
				case 4:
					return (float) (-1.3 + v0 + 0.01486*phaseAngleDegree);
				case 5:
					return (float) (-8.93 + v0);
				case 6:
					var Jt = SkyCore.navigator.JD;
					// Julian centuries from JD 2451545.0. The two angles below are polynomials in
					// them, and sa depends on them together with the observer-to-body direction.
					double eT = (Jt - 2451545.0) / 36525;
					var eE = Mathf.Deg2Rad * ((((4e-6 * eT) - 0.012998) * eT) + 28.075216);
					var eProg = Mathf.Deg2Rad * (((0.000412 * eT) + 1.394681) * eT + 169.50847);
					
					Vector3D hpos = SkyCore.navigator.GetObserverHeliocentricEclipticPosition();
					Vector3D arpos = position - hpos;
					var ara = Math.Atan2(arpos.z, arpos.x);
					var adu = Math.Atan2(-arpos.y, Math.Sqrt(arpos.x * arpos.x + arpos.z * arpos.z));
					var sa = (Math.Sin(eE) * Math.Cos(adu) * Math.Sin(ara - eProg)) - (Math.Cos(eE) * Math.Sin(adu));
					var eMds = (-2.6*Math.Abs(sa)) + 1.25*sa*sa;
					
					return (float) (-8.68 + v0 + 0.0440*phaseAngleDegree + eMds);
				case 7:
					return (float) (-6.85 + v0);
				case 8:
					return (float) (-7.05 + v0);
				case 91:
					return (float) (-1 + v0);
			}
			return 9.9f;
		}
		
		/// <summary>
		/// Sets near to distance minus focus, never below the camera's near clip plane, and
		/// farmnear to the span from near out to distance plus focus. Bodies with a parent that are
		/// not Moon-related use focus min(59 × radius, 560). If the parent lies within 560, the
		/// center moves to the parent and focus covers at least the gap. Moon-related bodies use
		/// 63.
		/// </summary>
		public void GetLocalNearFar(out double near, out double farmnear, bool withNeighbors = true)
		{
			Vector3D center = position;
			double focus = SurfaceRadius;
			bool isMoon = baseObject.Name == "Moon" || baseObject.parent != null && baseObject.parent.Name == "Moon";
			if (withNeighbors && baseObject.parent != null && !isMoon) {
				focus = Math.Min(59 * baseObject.Radius, 560);
				var parentPosition = baseObject.parent.GetPosition(SkyCore.navigator);
				var dualFocus = Vector3D.Distance(ref parentPosition, ref center);
				if (dualFocus < 560) {
					center = parentPosition;
					focus = Math.Max(dualFocus, Math.Min(59 * baseObject.parent.Radius, 560));
				}
			}

			if (isMoon) {
				focus = 63;
			}

			double distance = Vector3D.Distance(center, SkyCore.skyViewer.ObserverCameraPosition);
			double minnear = distance + focus;
			// minnear was fixed before this step, so only near moves closer. For example, a
			// 60-degree FOV multiplies the distance by cos 30°, about 0.866.
			if (States.infoFade > 0.5) {
				distance *= Math.Cos(SkyCore.skyViewer.UniversalFieldOfView / 2 * (Math.PI / 180));
			}
			near = Math.Max(SkyCore.skyViewer.ObserverCamera.nearClipPlane, distance - focus);
			farmnear = minnear - near;
		}

		/// <summary>
		/// Uses squared distances, so the product in the denominator is the square of the distance
		/// product. Zero albedo or radius gives zero flux, and Log10(0) then makes the magnitude
		/// +∞.
		/// </summary>
		private float GetDefaultMagnitude()
		{
			Vector3D observer = SkyCore.navigator.GetObserverPosition();
			Vector3D sun = SkyCore.navigator.Sun.position;

			Vector3D dopos = observer - position;
			double dodistance = dopos.sqrMagnitude / 23455.0 / 23455.0;
			double cdistance = (position - sun).sqrMagnitude / 23455.0 / 23455.0;
			double phaseAngle = UnsignedPhaseAngle;
			double cos_phi = Math.Cos(phaseAngle);
			// Same phase function as the per-planet flux formula: 1 at angle 0 and 0 at π.
			double phase = (1 - phaseAngle / Math.PI) * cos_phi + Math.Sqrt(1 - cos_phi * cos_phi) / Math.PI;
			var radius = baseObject.Radius/23455.0;
			var flux_sun = 2 * baseObject.Albedo * radius * radius * phase / (3 * cdistance * dodistance);
			return (float)(-26.73 - 2.5 * Math.Log10(flux_sun));
		}
	}
}
