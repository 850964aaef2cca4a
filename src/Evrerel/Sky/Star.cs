/*
 * Represents a catalogued star that is mapped to a SQLite table and holds the B–V colour index,
 * spectral type and HR, HIP and HD catalogue numbers. From these it derives temperature, radius,
 * display colour, size index and search icon. Display text is built lazily and cached on first
 * use: title, the sort key priorityString, the search terms and the catalogue comment. Static
 * Compare builds the sort key itself, so stars can be sorted before any title is read. The static
 * CurrentCommentType picks which figure Comment returns, and GetValueForKey answers info-panel
 * lookups by string key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SQLite;

namespace Evrerel.Sky
{
    /// <summary>
    /// Star.
    /// </summary>
    public class Star : StaticObject, IInfoObject, IComparable<Star>
    {
        public enum CommentType
        {
            Default,
            Distance,
            Radius,
            Brightness
        }
        /// <summary>
        /// Static, so one setting switches the Comment text of every star at once.
        /// </summary>
        public static CommentType CurrentCommentType = CommentType.Default;

        public float bv { get; set; }

        /// <summary>
        /// SQLite skips [Ignore] members when mapping columns; the colour is recomputed from bv on
        /// each read.
        /// </summary>
        [Ignore]
        public Color color
        {
            get
            {
                return SkyUtils.ColorFromBV(bv);
            }
        }

        public String spectralType { get; set; }

        [Indexed]
        public int HR { get; set; } //HR points to Harvard Revised catalog number

        [Indexed]
        public int HIP { get; set; }

        [Indexed]
        public int HD { get; set; } //HD points to Henry Draper catalogue

        public float Radius
        {
            get
            {
                float sunTemperature = 5800f;
                float sunAbsoluteMagnitude = 4.83f;
                float temperatureRatio = sunTemperature / Temperature;
                // Absolute magnitude M = m + 5 − 5·log10(d), with d in parsecs. At d = 10 the log
                // term cancels, so M equals m.
                float absoluteMagnitude = magnitude + 5f * (1f + Mathf.Log10(1f / distance));
                // Result is in solar radii: (Tsun/T)² times 2.51^(ΔM/2), the square root of the
                // luminosity ratio. A star with T = 5800 K and M = 4.83 gives exactly 1.
                return temperatureRatio * temperatureRatio * Mathf.Pow(2.51f, (sunAbsoluteMagnitude - absoluteMagnitude) * 0.5f);
            }
        }

        public float Temperature
        {
            get
            {
                // Converts B–V to kelvin. For bv = 0.65 the sum is 4600·(1/2.298 + 1/1.218) ≈
                // 4600·1.2562 ≈ 5778 K, close to the solar value used in Radius.
                return 4600f * (1f / (0.92f * bv + 1.7f) + 1f / (0.92f * bv + 0.62f));
            }
        }

        [Ignore]
        public float MagnitudeIndex
        {
            get
            {
                // Brighter stars get larger values, clamped to 2..32. For m = 5 it gives 5.
                // Anything brighter than about m = 0.97 gives 32, and anything fainter than about
                // m = 7 gives 2.
                return Mathf.Clamp(Mathf.Pow(10, -magnitude / 5f) * 50, 2f, 32f);
            }
        }

        private void UpdateDerivedFields()
        {
            // When Localize hands back the key unchanged, the star has no localized proper name.
            string locTag = "name_" + tag;
            String localizedName = Localization.Localize(locTag, "name");
            if (locTag == localizedName) // not localized, no name -> show catalog name only
            {
                if (name == null)
                {
                    name = CatalogName;
                    // A star with no name uses its catalogue name unpadded, with no leading space
                    // in its sort key.
                    priorityString = name;
                    title = name;
                }
                else
                {
                    string sName = Localization.Localize("name_" + constellation, "name");
                    // The sort key starts with one space and the localized constellation name. A
                    // space follows only when the name starts with a character above '9', so
                    // numeric names join the constellation directly.
                    priorityString = " " + sName + (name[0] > '9' ? " " : string.Empty);
                    // Zero-pads numeric names to three digits: "7" becomes "007", so it compares
                    // before "12" as text.
                    if (name.IsNumeric()) priorityString += (name.Length < 2 ? "00" : name.Length < 3 ? "0" : string.Empty) + name;
                    title = name + " " + sName;
                }
            }
            else
            {                
                // Localized proper names get two leading spaces in the sort key, one space more
                // than constellation-based names.
                priorityString = "  " + localizedName;
                title = localizedName;
                if (name == null) name = CatalogName;
            }
        }

        string CatalogName
        {
            get
            {
                // Only HR numbers 1..9999 count; otherwise the HIP name is used.
                if (HR > 0 && HR < 10000) return "HR " + HR;
                // The HIP branch also writes name as a side effect of reading this property.
                return name = "HIP " + HIP;
            }
        }

        /// <summary>
        /// Orders by id, unlike the static Compare, which orders by display sort key. A null other
        /// sorts before this star.
        /// </summary>
        public int CompareTo(Star other)
        {
            if (other == null) return 1;
            return this.id.CompareTo(other.id);
        }

        public static int Compare(Star a, Star b)
        {
            // Builds the sort key on demand, so Compare works on stars whose Title was never read.
            if (a.priorityString == null) a.UpdateDerivedFields();
            if (b.priorityString == null) b.UpdateDerivedFields();
            int result = String.Compare(a.priorityString, b.priorityString);
            return result;
        }

        public override SkyObjectType type
        {
            get
            {
                return SkyObjectType.Star;
            }
        }

        public override string tag
        {
            get
            {
                // HR 0 falls back to the HIP number. The tag feeds the localization key "name_" +
                // tag and galleryTag.
                if (HR == 0) return "hip" + HIP;
                return "hr" + HR;
            }
        }

        public override double targetFov {
            get {
                return 4.0;
            }
        }

        public override double fakeDistance
        {
            get
            {
                // Scales parsecs by 5e7 and caps the result at 1e12. Distance 10 gives 5e8, and an
                // unknown distance (0) is placed at the cap.
                return (distance == 0) ? 1e+12 : Math.Min(distance * 5e+7, 1e+12);
            }
        }

        public String[] GetFactsIdentifiers()
        {
            return new string[] { "Star" };
        }

        public String GetFiguresKind()
        {
            return "star";
        }

        public override String Title
        {
            get
            {
                if (title == null) UpdateDerivedFields();
                return title;
            }
        }

        public override IList<String> Search
        {
            get
            {
                // Built once and cached, so later changes to Title or the catalogue numbers are
                // not reflected.
                if (search == null)
                {
                    search = new List<String>();
                    search.Add(Title);
                    // The localized form is added only when it differs, to avoid a duplicate
                    // entry.
                    var titleLocalized = Utils.LocalizeGreekAndSuperscore(Title);
                    if (!string.Equals(Title, titleLocalized)) search.Add(titleLocalized);
                    if (HIP > 0) search.Add("HIP " + HIP);
                    if (HR > 0 && HR < 10000) search.Add("HR " + HR);
                    if (HD > 0) search.Add("HD " + HD);
                    search.Add(Localization.Localize("Stars"));
                }
                return search;
            }
        }

        public override string Comment
        {
            get
            {
                switch (CurrentCommentType)
                {
                    case CommentType.Default:
                        return OtherCatalog;
                    case CommentType.Brightness:
                        return Localization.Localize("Visual_magnitude") + ": " + FormatUtils.FormatValue(magnitude);
                    case CommentType.Distance:
                        return Localization.Localize("Distance") + ": " + (distance == 0 ? "-" : FormatUtils.FormatDistancePC(distance));
                    case CommentType.Radius:
                        return Localization.Localize("RADIUS_TAG_NAME") + ": " + FormatUtils.FormatValue(Radius) + " x " + Localization.Localize("name_Sun", "name");
                    default:
                        return null;
                }
            }
        }

        string OtherCatalog
        {
            get 
            {
                // Joins "HIP a, HR b, HD c" with commas only between parts that are present. HIP
                // 0, HR 12, HD 5 gives "HR 12, HD 5". With no valid number, comment stays null and
                // is rebuilt on the next read.
                if (comment == null)
                {
                    if (HIP > 0) 
                    {
                        comment = "HIP " + HIP;
                        if ((HR > 0 && HR < 10000) || HD > 0) comment += ", ";
                    }
                    if (HR > 0 && HR < 10000) 
                    {
                        // Appending to a null comment in C# yields just the appended text, so a
                        // missing HIP leaves no leading separator.
                        comment += "HR " + HR;
                        if (HD > 0) comment += ", ";
                    }
                    if (HD > 0) comment += "HD " + HD;
                }
                return comment;
            }
        }

        #region IInfoObject

        public String GetInfographicsKind()
        {
            return null;
        }

        public String GetValueForKey(String key, double JD, SkyObject sun, INavigator navigator)
        {
            if (key == "RA")
            {
                return FormatUtils.HourToString(ra);
            }
            if (key == "DEC")
            {
                return FormatUtils.DegreeToString(dec, true);
            }
            if (key == "VISUAL_MAGNITUDE")
            {
                return FormatUtils.FormatValue(magnitude);
            }
            if (key == "ABSOLUTE_MAGNITUDE")
            {
                // Uses the same absolute-magnitude formula as Radius, in double precision, and
                // shows "-" when the distance is unknown.
                return (distance == 0 ? "-" : FormatUtils.FormatValue(magnitude + 5 * (1 + Math.Log10(1.0 / distance))));
            }
            if (key == "AZM")
            {
                return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            }
            if (key == "ALT")
            {
                return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            }
            if (key == "CONSTELLATION")
            {
                return (constellation != null ? Localization.Localize("name_" + constellation, "name") : null);
            }
            if (key == "DISTANCE_FROM_SUN")
            {
                // Distance is stored in parsecs and converted to light-years for display.
                return (distance == 0 ? "-" : FormatUtils.FormatDistanceLY(FormatUtils.PC2LY * distance));
            }
            if (key == "OTHER_CATALOG")
            {
                return OtherCatalog;
            }
            if (key == "SPECTRAL_CLASS")
            {
                // Removes every "..." sequence from the stored spectral type before display.
                return spectralType.Replace("...", string.Empty);
            }

            return null;
        }

        #endregion

        #region ICommon_DevOnly_Internal

        public String galleryTag
        {
            get
            {
                return tag;
            } 
        }

        public Boolean Allowed3D
        {
            get
            {
                return true;
            }
        }

        public Boolean AtlasAvailability
        {
            get
            {
                return false;
            }
        }

        [Ignore]
        public string priorityString { get; set; }

        public List<String> Missions
        {
            get
            {
                return null;
            }
        }

        public override Texture Icon
        {
            get
            {
                // The "@2x" suffix selects high-density textures when the pixel scale is 2 or
                // more.
                var at = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                // Uses the first letter of the spectral type, so "G2V" looks for "Star_G", then
                // "Star_G@2x" on high-density screens.
                var type = string.IsNullOrEmpty(spectralType) ? string.Empty : "_" + spectralType[0];
                Texture icon = Resources.Load("Textures/Interface/Search/Stars/Star" + type + at) as Texture;
                if (icon == null)
                {
                    // Falls back to the generic star icon when no texture exists for that spectral
                    // letter.
                    icon = Resources.Load("Textures/Interface/Search/Stars/Star" + at) as Texture;
                }
                return icon;
            }
        }
        #endregion

        public override string ToString()
        {
            // Debug text listing id, constellation, HR and HIP.
            return String.Format("[Star: id={0}, constellation={1}, HR={2}, HIP={3}]", id, constellation, HR, HIP);
        }
    }
}
