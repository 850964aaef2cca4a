/*
 * SolarObject wraps a BaseSolarObject for the sky view: it adds display scaling, camera planning,
 * brightness and info-panel text on top of the orbital data. Position and radius always come from
 * baseObject, usually at TimeManager.Instance.JD or a given JD. Other values build on these: near
 * and far bounds, field of view, angular size and magnitude. Titles, tags and search terms are
 * computed lazily from name and localization and then cached. GetValueForKey gives the info panel
 * one string per key, and a localized override takes priority over the computed value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel.Sky {
    public class SolarObject : SkyObject, IInfoObject {
    
        public BaseSolarObject baseObject;

        /// <summary>
        /// Multiplier applied to the drawn radius, driven by FakeSizeProgress between 1 and
        /// _fakeRadiusScale.
        /// </summary>
        public float currentRadiusScale = 1;

        public bool canBeShown = true;

        /// <summary>
        /// Target scale reached at progress 1; it stays 0 unless a subclass sets it, so full
        /// progress shrinks the scale to 0.
        /// </summary>
        protected float _fakeRadiusScale = 0;
        protected float _fakeSizeProgress = 0.0f;

		public float FakeSizeProgress {
			get {
				return _fakeSizeProgress;
			}
			// The value is clamped to 0..1 and the scale is interpolated linearly; for example a
			// fake scale of 3 at progress 0.5 gives 1 + 2 * 0.5 = 2.
			set {
				_fakeSizeProgress = Mathf.Clamp01(value);
				currentRadiusScale = 1 + (_fakeRadiusScale - 1) * _fakeSizeProgress;
			}
		}

        public SolarObject(int id, SkyObjectType type, string name, BaseSolarObject baseObject, bool isMoon) {
            this.id = id;
            _type = type;
            this.baseObject = baseObject;
            this.name = name;
            IsMoon = isMoon;
            HasMissions = false;
            IsSelectable = true;

            // Zero albedo makes GetMagnitude infinite and the ALBEDO value "-", so subclasses set
            // a real value.
            Albedo = 0;
            TrajectoryObject = new SolarTrajectoryObject(this);
            // The direction is computed at most once per viewer per frame; the frame count is the
            // cache's second key, so a new frame recomputes it from the viewer's current position.
            MinAllowablePixelSize = 4f * Utils.NotRoundedPixelScale(1);
            directionCached = new Evrerel.MathLib.CacheEx<IViewer, int, Evrerel.MathLib.Vector3D>((IViewer x, int f) => {
                return GetDirection(x.Position);
            });
        }

        public bool IsSelectable { get; protected set; }

        public bool HasMissions { get; protected set; }

        public ModelType ObjectModelType { get; protected set; }

        protected double Albedo { get; set; }

        /// <summary>
        /// Asteroids, comets and dwarfs are clamped up to at least 1, while other types only
        /// replace a non-positive radius. A radius of 0.5 gives 1 for an asteroid but stays 0.5 for
        /// a planet.
        /// </summary>
        public double SurfaceRadiusAtMaximalZoom {
            get {
                if (type == SkyObjectType.Asteroid || type == SkyObjectType.Comet || type == SkyObjectType.Dwarf) {
                    return Math.Max(baseObject.Radius, 1.0);
                }
                return baseObject.Radius > 0 ? baseObject.Radius : 1;
            }
        }

        public float MinAllowablePixelSize { get; protected set; }

        public static double MaxCometTailDistance {
            get {
                return 23481.065876628472;
            }
        }

        /// <summary>
        /// True only for a MissionSolarObject whose parent at the current JD is this exact
        /// baseObject, compared by reference, and whose orbit at that JD is stationary.
        /// </summary>
        public bool HasLandingMission(SkyObject skyObject) {
            var obj = skyObject as MissionSolarObject;
            return obj != null && System.Object.ReferenceEquals(baseObject, obj.baseObject.Parent(TimeManager.Instance.JD)) &&
                obj.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType == SolarOrbit.OrbitType.Stationary;
        }

        public bool IsMoon { get; set; }

        public virtual string TypeIdentifier {
            get {
                return null;
            }
        }

        /// <summary>
        /// Gives the near distance and the depth (far minus near) needed to draw this object. With
        /// withNeighbors the extent also covers nearby ancestors in the parent chain and the
        /// apparent path of motion.
        /// </summary>
        public void GetLocalNearFar(double JD, IViewer viewer, out double near, out double farmnear, bool withNeighbors = true) {
            var zeroPoint = viewer.ZeroPoint + viewer.Position;

            var targetPosition = GetPosition(JD, zeroPoint);
            double r = targetPosition.magnitude;
            double size = viewer.SurfaceRadius(this);
            if (withNeighbors) {
                // The viewer's surface radius is replaced by 65 radii, capped at 560.
                size = Math.Min(65 * baseObject.Radius, 560);
                var parent = baseObject;
                while (parent != null) {
                    var newParent = parent.Parent(JD);
                    // The walk stops below the top of the hierarchy: a parent that has no parent
                    // of its own is never taken.
                    if (newParent == null || newParent.Parent(JD) == null) {
                        break;
                    }
                    var newParentPosition = newParent.GetPosition(JD, zeroPoint);
                    if (Evrerel.MathLib.Vector3D.Distance(ref newParentPosition, ref targetPosition) > 560) {
                        break;
                    }
                    // An ancestor more than 10 times farther from the viewer than the target is
                    // not framed.
                    if (newParentPosition.magnitude > 10 * r) {
                        break;
                    }
                    parent = newParent;
                }
                if (!ReferenceEquals(parent, baseObject)) {
                    var bigParentPosition = parent.GetPosition(JD, zeroPoint);
                    // The extent becomes the larger of the distance to the chosen ancestor and
                    // that ancestor's own capped extent, and depth is measured from the ancestor.
                    size = Math.Max(Evrerel.MathLib.Vector3D.Distance(ref bigParentPosition, ref targetPosition), Math.Min(65 * parent.Radius, 560));
                    r = bigParentPosition.magnitude;
                }
                if (TrajectoryObject != null) {
                    // Samples the position a tiny step later, at least 0.001 days, to estimate the
                    // direction of motion relative to the line of sight.
                    var step = Math.Max(0.001, TrajectoryObject.TrajectoryPeriod(JD) / 100000.0);
                    var nextPlace = GetPosition(JD + step, zeroPoint);
                    var velocityAngle = Evrerel.MathLib.Vector3D.Angle(targetPosition, nextPlace - targetPosition);
                    // Motion nearly along the line of sight inflates the extent. The sine is
                    // floored at 0.01, so the term grows by at most 100 times UniversalTan * r.
                    size = Math.Max(size, (viewer.UniversalTan * r) / Math.Max(0.01, Math.Abs(Math.Sin(velocityAngle))));
                }
            }
            double f = r + size;
            // Only the near side is scaled by UniversalCos. The far side uses the unscaled r, so
            // farmnear = r + size - near.
            r = r * viewer.UniversalCos;
            near = Math.Max(viewer.Near, r - size);
            farmnear = f - near;
        }

        /// <summary>
        /// Full angular diameter in radians, seen from the navigator at the current time.
        /// </summary>
        public double SpheroidAngularSize
        {
            get {
                double distanceToPlanet = Evrerel.MathLib.Vector3D.Distance(baseObject.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter), SkyCoreBase.NavigatorPosition);
                return Math.Atan2(baseObject.Radius, distanceToPlanet) * 2;
            }
        }

        public virtual double AngularSize {
            get {
                return SpheroidAngularSize;
            }
        }

        public override Evrerel.MathLib.Vector3D GetPosition(double JD, Evrerel.MathLib.Vector3D zeroPoint) {
            return baseObject.GetPosition(JD, zeroPoint);
        }

        Evrerel.MathLib.CacheEx<IViewer, int, Evrerel.MathLib.Vector3D> directionCached;
        /// <summary>
        /// Per-frame cached direction; see the constructor.
        /// </summary>
        public override Evrerel.MathLib.Vector3D GetDirection(IViewer viewer) {
            return directionCached.CachedData(viewer, Time.frameCount);
        }

        /// <summary>
        /// Angular semi-diameter in degrees; unlike SpheroidAngularSize it is not doubled.
        /// </summary>
        public override double GetRiseSetCorrection(double JD, INavigator navigator) {
            double distanceToPlanet = Evrerel.MathLib.Vector3D.Distance(baseObject.GetPosition(JD, navigator.Center(JD)), navigator.Position(JD));
            double radius = Math.Atan2(baseObject.Radius, distanceToPlanet);
            return radius * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Refraction in degrees grows as the altitude falls. At altitude 0 the tangent argument is
        /// 10.3/5.11 ≈ 2.016°, which gives about 0.483°.
        /// </summary>
        public virtual double GetRefractionCorrection(double JD, INavigator navigator) {
            double altitude = GetAltitude(JD, navigator);
            double refraction =
                0.00029670597283903602 / Math.Tan(Mathf.Deg2Rad * (altitude + (10.3 / (altitude + 5.11)))) * Mathf.Rad2Deg;
            return refraction;
        }

        protected SkyObjectType _type;

        public override SkyObjectType type {
            get { return _type; }
        }

        /// <summary>
        /// Moons use their parent's radius, so the parent appears in the frame. The ratio widens
        /// the view on elongated screens: at 1920x1080 it is 1.5 * 1.778 ≈ 2.67, and the angle is
        /// converted to degrees.
        /// </summary>
        public override double TargetFov(Evrerel.MathLib.Vector3D from, double JD) {
            double radius = IsMoon ? baseObject.Parent(JD).Radius : SurfaceRadiusAtMaximalZoom;
            double ratio = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
            return 2.0 * Math.Atan2(ratio * radius, Evrerel.MathLib.Vector3D.Distance(position, from)) * 57.295779513082323;
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator) {
            Evrerel.MathLib.Vector3D observerPosition = navigator.Position(JD);
            // Squared distances to the observer and to the origin, each divided twice by the same
            // constant used for the AU distances below.
            double r2e = (observerPosition - position).sqrMagnitude / 23481.065876628472 / 23481.065876628472;
            double r2s = realPosition.sqrMagnitude / 23481.065876628472 / 23481.065876628472;
            
            double PhaseAngle = UnsignedPhaseAngle(sun);

            double cos = Math.Cos(PhaseAngle);
            // Phase factor: 1 at phase angle 0, 1/π ≈ 0.318 at π/2 and 0 at π. A zero factor or
            // zero albedo makes the brightness 0, so Log10 returns negative infinity and the
            // magnitude becomes positive infinity.
            double shineSizeMultiplier = ((1.0 - PhaseAngle / Math.PI) * cos + Math.Sqrt(1.0 - cos * cos) / Math.PI);

            double radiusInParsecs = baseObject.Radius / 23481.065876628472;
            double readuisSquared = radiusInParsecs * radiusInParsecs;
            double visibleArea = 2 * Albedo * readuisSquared * shineSizeMultiplier;

            double attenuation = 3.0 * r2s * r2e;

            double brightness = visibleArea / attenuation;
            return (float)(-26.73 - 2.50 * Math.Log10(brightness));
        }

        private string _tag;

        /// <summary>
        /// Built once from name with "/" replaced by "_", then cached, so later changes to name do
        /// not affect it.
        /// </summary>
        public override string tag {
            get {
                if (_tag == null) {
                    _tag = name.Replace("/", "_");
                }
                return _tag;
            }
        }

        public override string Title {
            get {
                // A localization that returns the key unchanged counts as missing, and the title
                // falls back to baseObject.Name. The result is cached in title.
                if (title == null) {
                    var titleKey = "name_" + tag;
                    var localizedString = Localization.Localize(titleKey, "name");
                    title = titleKey == localizedString ? baseObject.Name : localizedString;
                }
                return title;
            }
        }

        /// <summary>
        /// Built once from Title and, when present, Comment.
        /// </summary>
        public override IList<string> Search {
            get {
                if (object.ReferenceEquals(search, null)) {
                    search = new List<string>();
                    search.Add(Title);
                    if (Comment != null) {
                        search.Add(Comment);
                    }
                }
                return search;
            }
        }

        public virtual string galleryTag {
            get {
                return tag;
            }
        }

        public bool Allowed3D {
            get { return true; }
        }

        public string[] GetFactsIdentifiers() {
            return new string[] { tag, TypeIdentifier };
        }

        public virtual string GetFiguresKind() {
            return null;
        }

        public virtual string GetInfographicsKind() {
            return tag;
        }

        /// <summary>
        /// A localized string under key + "_TAG_VALUE_" + tag overrides any computed value. Unknown
        /// keys return null.
        /// </summary>
        public virtual string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator) {
            String identifier = key + "_TAG_VALUE_" + tag;
            String localization = Localization.Localize(identifier, "info");
            if (!identifier.Equals(localization)) {
                return localization;
            }

            if ("RA".Equals(key)) {
                return FormatUtils.HourToString(GetRa(navigator.Position(JD)));
            }

            if ("DEC".Equals(key)) {
                return FormatUtils.DegreeToString(GetDec(navigator.Position(JD)), true);
            }

            if ("AZM".Equals(key)) {
                return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            }

            if ("ALT".Equals(key)) {
                return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            }

            if ("RISE".Equals(key)) {
                return FormatUtils.FormatTime(SkyObjectCalculator.GetTodayRiseTime(this, JD, navigator));
            }

            if ("SET".Equals(key)) {
                return FormatUtils.FormatTime(SkyObjectCalculator.GetTodaySetTime(this, JD, navigator, 0));
            }

            if ("DISTANCE_FROM_SUN".Equals(key)) {
                if (name == "Sun")
                    return "-";
                // The quotient is formatted as AU.
                double d2Sun = Evrerel.MathLib.Vector3D.Distance(baseObject.GetPosition(JD, navigator.Center(JD)), sun.position) / 23481.065876628472;
                return FormatUtils.FormatDistanceAU(d2Sun);
            }

            if ("DISTANCE_FROM_EARTH".Equals(key) || "DISTANCE_FROM_EARTH_IMP".Equals(key)) {
                double d2earth = Evrerel.MathLib.Vector3D.Distance(baseObject.GetPosition(JD, navigator.Center(JD)), navigator.Position(JD)) / 23481.065876628472;
                // Below 0.01 of the AU unit, the distance switches to kilometres, or to miles for
                // the _IMP key.
                if (d2earth < 1e-2) {
                    return "DISTANCE_FROM_EARTH".Equals(key) ? FormatUtils.FormatKM(d2earth * 1.495978707e+08) : FormatUtils.FormatMI(d2earth * 1.495978707e+08);
                }
                return FormatUtils.FormatDistanceAU(d2earth);
            }

            if ("VISUAL_MAGNITUDE".Equals(key)) {
                float m = GetMagnitude(sun, JD, navigator);
                // Infinity occurs for zero albedo or a phase angle of π.
                if (Single.IsInfinity(m))
                    return "-";
                return FormatUtils.FormatValue(m);
            }

            if ("APPARENT_DIAMETER".Equals(key)) {
                if (AngularSize < 1e-7)
                    return "-";
                double angularSizeInDeg = AngularSize * Mathf.Rad2Deg;
                return FormatUtils.DegreeToString(angularSizeInDeg, false);
            }

            if ("ALBEDO".Equals(key)) {
                if (Albedo == 0)
                    return "-";
                return FormatUtils.FormatValue(Albedo);
            }

            if ("RADIUS".Equals(key)) {
                if (baseObject.Radius == 0)
                    return "-";
                return FormatUtils.FormatKM(baseObject.Radius * 6371d);
            }

            if ("PERIOD".Equals(key)) {
                // A period above 1e20 is treated as unbounded.
                if (baseObject.Period(JD) > 1e+20)
                    return "-";
                return FormatUtils.FormatYears(baseObject.Period(JD) / 365.25);
            }

            return null;
        }

        /// <summary>
        /// The phase angle (radians, 0..2pi) at the object's transit on the local day of JD, seen by
        /// the navigator's observer: below pi while the object stands east of the Sun (waxing).
        /// </summary>
        public double GetPhaseAngleAtTransitTime(SkyObject sun, double JD, INavigator navigator) {
            double start = TimeUtils.StartOfDay(JD);
            // The transit is searched within the local day that contains JD.
            double jd = this.GetCulminationTime(navigator, start, start + 1);
            var center = navigator.Center(jd);
            var observer = navigator.Position(jd);
            var pos = GetPosition(jd, center);
            var sunPos = sun.GetPosition(jd, center);
            double angle = Evrerel.MathLib.Vector3D.Angle(sunPos - pos, observer - pos);
            // Right-ascension difference, in hours, between the object and the Sun, reduced modulo
            // 24. For example, object 14h and Sun 10h give 4, which is below 12, so the plain
            // angle is returned.
            double east = Evrerel.MathLib.MathEx.Remainder(SkyUtils.WorldToRaDec(pos - observer).x - SkyUtils.WorldToRaDec(sunPos - observer).x, 24);
            return east < 12 ? angle : 2 * Math.PI - angle;
        }

        public virtual bool AtlasAvailability {
            get { return false; }
        }

        /// <summary>
        /// Null while HasMissions is false, which the constructor sets. Otherwise each call returns
        /// a new list.
        /// </summary>
        public List<string> Missions {
            get {
                if (!this.HasMissions)
                    return null;
                var missions = new List<string>(ObjectsDB.MissionsTags(this)); 
                return missions;
            }
        }
    }
}
