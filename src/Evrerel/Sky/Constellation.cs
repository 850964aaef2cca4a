/*
 * Represents a constellation loaded from a SQLite table, and supplies the info panel, search and
 * icon data for it. Its scene size scale sets the field of view for framing it. ScaleBrightness
 * uses that field of view to fade the constellation as the view zooms in. Localized comment and
 * search lists are built on first access and cached in inherited fields.
 */
using System;
using System.Collections.Generic;
using SQLite;
using UnityEngine;
using Evrerel;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class Constellation : StaticObject, IInfoObject
    {
        /// <summary>
        /// Camera distance used with RadiusInScene to work out the framing angle in targetFov.
        /// </summary>
        public static float MagicDistance = 40;

        public Constellation()
        {
        }

        public string latinName { get; set; }
        public int numberOfStars { get; set; }
        public float scale { get; set; }
        public float imageRa { get; set; }
        public float imageDec { get; set; }
        public float angle { get; set; }
        public string model { get; set; }

        /// <summary>
        /// Members marked Ignore are left out of the SQLite table mapping and are computed at run
        /// time.
        /// </summary>
        [Ignore]
        public Vector3D imageDirection
        {
            get { return SkyUtils.RaDecToWorld(imageRa, imageDec); }
        }

        [Ignore]
        public float brightness { get; set; }

        public override SkyObjectType type
        {
            get { return SkyObjectType.Constellation; }
        }

        [Ignore]
        public override float magnitude
        {
            get { return 10; }
            // The setter discards values, so magnitude always reads as 10.
            set { }
        }

        public double RadiusInScene
        {
            get { return scale*ConstellationGameObject.MagicScaleMultiplyier; }
        }

        public override double targetFov
        {
            get
            {
                // The long screen side divided by the short side, times 1.5. On a 1920×1080 screen
                // this is 1.5 × 1.778 ≈ 2.67, so landscape and portrait give the same framing.
                var w2h = 1.5 * (float)System.Math.Max(Screen.width, Screen.height) / (float)System.Math.Min(Screen.width, Screen.height);
                // Twice the angle subtended by the widened radius at MagicDistance. With
                // RadiusInScene 10 and w2h 2.67, atan2(26.7, 40) ≈ 0.589 rad, so the result is
                // about 1.18 rad.
                var angularRadiusRad = 2 * Math.Atan2(w2h * RadiusInScene, (double) MagicDistance); //rad
                // Converts radians to degrees (180/π).
                var fov = angularRadiusRad * 57.29577951308232;
                return fov;
            }
        }

        public string[] GetFactsIdentifiers()
        {
            return new string[] {tag};
        }

        public string GetFiguresKind()
        {
            return "constellation";
        }

        public string GetInfographicsKind()
        {
            return null;
        }

        public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            // Unknown keys return null, and the caller can use that to leave the row out.
            if (key == "RA")
                return FormatUtils.HourToString(ra);
            else if (key == "DEC")
                return FormatUtils.DegreeToString(dec, true);
            else if (key == "VISUAL_MAGNITUDE")
                return magnitude.ToString();
            else if (key == "AZM")
                return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            else if (key == "ALT")
                return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            else if (key == "CONSTELLATION_LATIN_NAME")
                return Localization.Localize(latinName);
            else if (key == "CONSTELLATION_STAR_COUNT")
                return numberOfStars.ToString();
            else
                return null;
        }

        public string galleryTag
        {
            get { return tag; }
        }

        public bool Allowed3D
        {
            get { return true; }
        }

        public bool AtlasAvailability
        {
            get { return false; }
        }

        public List<string> Missions
        {
            get { return null; }
        }

        public override string Comment
        {
            get
            {
                if (this.comment == null)
                {
                    var locIdentifier = "syn_" + this.tag;
                    var comment = Localization.Localize(locIdentifier, "name");
                    // If localization hands back the key, there is no translation and null is
                    // stored. The lookup then runs again on every read.
                    this.comment = (locIdentifier == comment) ? null : comment;
                }
                return this.comment;
            }
        }

        public override IList<string> Search
        {
            get
            {
                if (this.search == null)
                {
                    this.search = new List<string>();
                    this.search.Add(Title);
                    // Comment is added only when a localized description exists.
                    if (Comment != null) this.search.Add(Comment);
                    this.search.Add(Localization.Localize("Constellation"));
                }
                return this.search;
            }
        }

        public override Texture Icon
        {
            get
            {
                // Loads the @2x texture variant on screens with a pixel scale of 2 or more. The
                // resource is loaded again on every read.
                var _2x = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                var icon = Resources.Load("Textures/Interface/Search/Constellations/" + tag + _2x) as Texture;
                return icon;
            }
        }

        public float ScaleBrightness(double currentUniversalFov)
        {
            // The brightness ramp runs from 0 at targetFov/3 up to 1 at targetFov/1.5. With
            // targetFov 60, a field of view of 30 gives (30−20)/(40−20) = 0.5.
            var @from = targetFov / 1.5;
            var to = targetFov / 3.0;
            var x = currentUniversalFov;
            return Mathf.Clamp01((float) ((x - to) / (@from - to)));
        }
    }
}
