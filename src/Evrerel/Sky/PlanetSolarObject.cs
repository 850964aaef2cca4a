/*
 * Wraps a planet, the Sun, the Moon or another solar-system body as a SolarObject. The constructor
 * builds a BaseSolarObject from the PlanetObject data and the supplied body math, and the
 * overrides then answer display questions from that object. Apparent magnitude is chosen by
 * numeric id: per-body formulas use the distances to the observer and to the Sun in au, id 31 adds
 * an Earth-shadow term and id 6 adds a ring-tilt term. Angular size, search tags, comments, icons,
 * figure kinds and info values are adjusted by name or tag, and otherwise fall back to the base
 * class.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Random = UnityEngine.Random;

namespace Evrerel.Sky
{
    public class PlanetSolarObject : SolarObject
    {
        /// <summary>
        /// Scene units per astronomical unit; GetMagnitude divides distances by it, so a distance
        /// of 23481.07 units becomes 1 au.
        /// </summary>
        private const double UnitsInAu = 23481.065876628472;

        /// <summary>
        /// Builds the underlying BaseSolarObject from the planet's name and radius, the given math
        /// and the parent, so later position and radius queries go through baseObject.
        /// </summary>
        public PlanetSolarObject(PlanetObject planet, BaseSolarObject parent, IBodyMath objectMath, bool isMoon) : base(planet.id, SkyObjectType.Planet, planet.name,
            new BaseSolarObject(planet.name, objectMath, parent, planet.radius),
            isMoon)
        {
            IsSelectable = planet.selectable;
            HasMissions = planet.hasMissions;

            ObjectModelType = (ModelType)planet.hasModel;
            _fakeRadiusScale = planet.fakeRadiusScale;

            if (IsSelectable)
            {
                // Only selectable bodies get a minimum on-screen size of 10 pixels scaled by the
                // device factor; the others keep the base default.
                MinAllowablePixelSize = 10f * Utils.NotRoundedPixelScale();
            }
        }

        override public string TypeIdentifier
        {
            get { return "Planets"; }
        }

        override public double AngularSize
        {
            get
            {
                // Saturn alone gets its angular size from a fixed constant over its current
                // distance from the navigator centre at TimeManager's JD, so the value shrinks as
                // that distance grows; GetValueForKey shows this value as the size with rings.
                if (name == "Saturn")
                {
                    double dist = baseObject.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter).magnitude;

                    return Math.Atan2(22.03578716057134, dist);
                }
                else
                {
                    return base.AngularSize;
                }
            }
        }

        public override double GetRiseSetCorrection(double JD, INavigator navigator)
        {
            // The total correction is the base size correction plus the refraction correction for
            // the same JD and navigator.
            double sizeCorrection = base.GetRiseSetCorrection(JD, navigator);
            double refractionCorrection = GetRefractionCorrection(JD, navigator);

            return sizeCorrection + refractionCorrection;
        }

        /// <summary>
        /// Visual magnitude
        /// </summary>
        /// <seealso cref="http://www.skyandtelescope.com/wp-content/observing_tools/interactivesky_source_code/interact/interactivesky/?p=8"/>
        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            // phase angle, rad
            double phase = UnsignedPhaseAngle(sun);
            // phase angle, degree
            double phase_deg = phase * (180 / Math.PI);

            // The observer is the navigator's position added to its centre at JD; both distances
            // below are then converted to au with UnitsInAu.
            Vector3D center = navigator.Position(JD) + navigator.Center(JD);
            Vector3D sunPos = sun.realPosition;
            double pos_len = Vector3D.Distance(realPosition, center) / UnitsInAu; // distance from the observer, au
            double sunpos_len = Vector3D.Distance(realPosition, sunPos) / UnitsInAu; // distance from the sun, au

            // phase correction
            double p_corr = 5 * Math.Log10(sunpos_len * pos_len);

            // Worked p_corr example: 5.2 au from the Sun and 4.2 au from the observer gives
            // 5·log10(21.84) ≈ 6.70, so id 5 returns about -8.93 + 6.70 = -2.23; at 1 au and 1 au
            // p_corr is 0.
            switch (id)
            {
                //-----------------------------------------------------------------
                //    Sun (based on distance)
                //-----------------------------------------------------------------
                case 0:
                    // Absolute magnitude 4.83 plus the distance modulus; at 1 au, dist ≈ 4.848e-6
                    // pc, log10 ≈ -5.314, so the result is 4.83 + 5·(-6.314) ≈ -26.74.
                    double dist = pos_len / 206264.806d; // from au -> parsecs
                    return (float)(4.83d + 5 * (Math.Log10(dist) - 1d));

                //-----------------------------------------------------------------
                //    Mercury
                //-----------------------------------------------------------------
                case 1:
                    // The Mercury term is a quadratic in the phase angle measured from 50°, so at
                    // 50° only 1.16 + p_corr remains.
                    double f = phase_deg - 50d;
                    return (float)(1.16d + p_corr +
                        0.02838d * f + 0.0001023d * f * f);

                //-----------------------------------------------------------------
                //    Venus
                //-----------------------------------------------------------------
                case 2:
                    return (float)(-4d + p_corr +
                        0.01322d * phase_deg +
                        0.0000004247 * phase_deg * phase_deg * phase_deg);

                //-----------------------------------------------------------------
                //    Moon
                //-----------------------------------------------------------------
                case 31:
                    double cos_phase = Math.Cos(phase);

                    Vector3D sun_pos = navigator.Center(JD);
                    double sun_pos_len = Vector3D.Distance(ref sun_pos, ref sunPos) / UnitsInAu; // distance from sun to Earth, au

                    double pos_len2 = pos_len * pos_len;
                    double sunpos_len2 = sunpos_len * sunpos_len;
                    double sun_pos_len2 = sun_pos_len * sun_pos_len;

                    // consider the Earth's shadow
                    double ill_coef = 1;

                    double r_earth = 6371d; // radius of Earth
                    double r_sun = 109 * r_earth; // radius of the Sun

                    double r_constraint = baseObject.Radius; // radius of the object

                    // The shadow is considered only when the moon's position, projected on the
                    // centre vector, reaches beyond the centre's distance squared; otherwise
                    // ill_coef stays 1.
                    if (Vector3D.Dot(realPosition, sun_pos) > sun_pos_len2)
                    {
                        r_sun /= UnitsInAu; // convert to au
                        r_earth /= UnitsInAu;

                        double s_1 = r_sun - r_earth;
                        double s_2 = Vector3D.Dot(realPosition, sun_pos) / sun_pos_len2;
                        double s_2_1 = r_sun - s_1 * s_2;
                        double s_3 = Math.Sqrt((1 - s_1 / sun_pos_len) * (sunpos_len2 - Vector3D.Dot(realPosition, sun_pos) * s_2));
                        double r_constrained = s_2_1 - s_3; // constrained radius of the Earth's shadow

                        // A shadow radius at least the moon's radius means full cover; the
                        // coefficient is tiny but not zero, so the later Log10 stays finite.
                        if (r_constrained >= r_constraint)
                        {
                            ill_coef = 0.000000001d;
                        }
                        else if (r_constrained > -r_constraint)
                        {
                            // For partial overlap the scaled radius x lies in (-1, 1) and the lit
                            // fraction is 0.5 - (asin x + x·sqrt(1-x²))/π: x = 0 gives 0.5, x near
                            // 1 gives near 0, x near -1 gives near 1.
                            r_constrained /= r_constraint;
                            ill_coef = 0.5d - (Math.Asin(r_constrained) + r_constrained
                                * Math.Sqrt(1 - r_constrained * r_constrained)) / Math.PI;
                        }
                    }

                    // The sine is taken as non-negative, matching a phase angle between 0 and π;
                    // fi is the Lambert-sphere phase law, 1 at phase 0 and 0 at phase π.
                    double sin_phase = Math.Sqrt(1 - cos_phase * cos_phase);
                    double fi = (1 - phase / Math.PI) * cos_phase + sin_phase / Math.PI;

                    double r = r_constraint / UnitsInAu;
                    double albedo = 0.136d;
                    // SIra is a flux ratio that grows with the square of the radius and falls with
                    // the squares of both distances; the magnitude is its -2.5·log10 offset from a
                    // fixed base.
                    double SIra = 2d * albedo * r * r * fi / (3d * pos_len2 * sunpos_len2) * ill_coef;

                    return (float)(-26.73d - 2.5d * Math.Log10(SIra));

                //-----------------------------------------------------------------
                //    Mars
                //-----------------------------------------------------------------
                case 4:
                    return (float)(-1.3d + p_corr +
                        0.01486d * phase_deg);

                //-----------------------------------------------------------------
                //    Jupiter
                //-----------------------------------------------------------------
                case 5:
                    return (float)(-8.93d + p_corr);

                //-----------------------------------------------------------------
                //    Saturn
                //-----------------------------------------------------------------
                case 6:
                    // correction for the tilt of the rings
                    var T_J = (JD - AstroConstants.J2000) / 36525.0;
                    // T_J counts Julian centuries from J2000; coef and alpha_0 are angles in
                    // radians from polynomials in T_J, used with the body's direction angles
                    // below.
                    var coef = Math.PI / 180 * ((0.000004d * T_J - 0.012998) * T_J + 28.075216);
                    var alpha_0 = Math.PI / 180 * ((0.000412 * T_J + 1.394681) * T_J + 169.50847);

                    var centerPosDec = navigator.Center(JD);
                    var posElement = realPosition - centerPosDec;
                    var alpha = Math.Atan2(posElement.z, posElement.x);
                    // Direction angles come from the body's offset to the navigator centre, with
                    // the y axis taken negated for delta.
                    var delta = Math.Atan2(-posElement.y, Math.Sqrt(posElement.x * posElement.x + posElement.z * posElement.z));
                    var E = Math.Sin(coef) * Math.Cos(delta) * Math.Sin(alpha - alpha_0) - Math.Cos(coef) * Math.Sin(delta);
                    // E depends on the viewing direction; V is 0 at E = 0, and at E = 0.4 it is
                    // -1.04 + 0.2 = -0.84, which makes the body brighter.
                    var V = -2.6 * Math.Abs(E) + 1.25 * E * E;

                    return (float)(-8.68d + p_corr + 0.044d * phase_deg + V);

                //-----------------------------------------------------------------
                //    Uranus
                //-----------------------------------------------------------------
                case 7:
                    return (float)(-6.85d + p_corr);

                //-----------------------------------------------------------------
                //    Neptune
                //-----------------------------------------------------------------
                case 8:
                    return (float)(-7.05d + p_corr);

                //-----------------------------------------------------------------
                //    Ninth planet
                //-----------------------------------------------------------------
                case 91:
                    return (float)(-1d + p_corr);
                // Ids without a formula, such as other moons, use the base magnitude.
                default:
                    return base.GetMagnitude(sun, JD, navigator);
            }
        }

        public override IList<string> Search
        {
            get
            {
                // A category tag is added to the list from base.Search only while the cached
                // search field is null; the value returned is base.Search read again, so the tag
                // shows only if that call hands back the same list.
                if (search == null)
                {
                    IList<string> planet_search = base.Search;
                    switch (id)
                    {
                        case 0: // Sun
                            planet_search.Add(Localization.Localize("Stars"));
                            break;
                        case 31:
                            break; // no search tag for Moon
                        case 91: // Ninth planet
                            planet_search.Add(Localization.Localize("dwarfs"));
                            break;
                        default:
                            planet_search.Add(Localization.Localize("Planets"));
                            break;
                    }
                }
                return base.Search;
            }
        }

        override public string Comment
        {
            get
            {
                if (comment == null)
                {
                    // Pluto skips the lookup, so its comment stays null.
                    if (name != "Pluto")
                    {
                        string tagKey = "syn_" + tag;
                        string t = Localization.Localize(tagKey, "name");
                        // Localize returning the key unchanged means there is no entry, so comment
                        // is left null and the lookup repeats on each read.
                        comment = (tagKey == t) ? null : t;
                    }
                }
                return comment;
            }
        }

        override public Texture Icon
        {
            get
            {
                var devicePixelRatio = Utils.PixelScale();
                // Screens with a pixel scale of 2 or more load the "@2x" variant; if no texture of
                // that name exists, Unity's Resources.Load gives null and so does the property.
                string device_pixel_suffix = devicePixelRatio >= 2f ? "@2x" : string.Empty;
                return Resources.Load("Textures/Interface/Search/Planets/" + baseObject.Name + device_pixel_suffix) as Texture;
            }
        }

        public override string GetFiguresKind()
        {
            // Tags are checked before IsMoon, so a body with tag Sun, Moon or Ninth never gets
            // "planet_moons".
            if (tag == "Sun")
                return "sun";
            else if (tag == "Moon")
                return "moon";
            else if (tag == "Ninth")
                return "ninth";
            else if (IsMoon)
                return "planet_moons";
            else
                return "planet";
        }

        public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            string value = base.GetValueForKey(key, JD, sun, navigator);

            // Saturn's diameter shows the spheroid size first, with the ring-inclusive AngularSize
            // in parentheses.
            if (key == "APPARENT_DIAMETER" && name == "Saturn")
            {
                value = FormatUtils.DegreeToString(SpheroidAngularSize * Mathf.Rad2Deg, false) + " (" + Localization.Localize("with_rings") + ": " + FormatUtils.DegreeToString(AngularSize * Mathf.Rad2Deg, false) + ")";
            }

            // An empty satellite list is shown as a dash.
            if (key == "SATELLITES" && string.IsNullOrEmpty(value))
            {
                value = "-";
            }

            // For the Ninth tag, any key with a localized "_TAG_VALUE_" entry replaces the
            // computed value, including the dash set above.
            if (tag == "Ninth")
            {
                var tag_comment = key + "_TAG_VALUE_" + tag;
                var tag_comment_localized = Localization.Localize(tag_comment, "info");
                if (tag_comment != tag_comment_localized)
                    return tag_comment_localized;
            }
            return value;
        }

        override public bool AtlasAvailability
        {
            // Only these three tags report an available atlas.
            get { return tag == "Venus" || tag == "Moon" || tag == "Mars"; }
        }
    }
}
