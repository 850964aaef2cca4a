/*
 * Holds the catalogue data for one deep-space object and answers what the sky view and info panels
 * ask of it: how large it appears, whether it is on screen, and how it is named, described,
 * searched and illustrated. Apparent size is viewer height divided by field of view, times the
 * object's angular dimension, and the visibility checks build on that. Title, Comment and Search
 * are built on first read and then cached in inherited fields. Their text is looked up through
 * Localization in the "name" table.
 */
using System;
using Evrerel.Lib;
using System.Collections.Generic;

namespace Evrerel.StarWalk
{
    public class DeepSpaceObject : StaticObject, IInfoObject
    {
        public int objectType { get; set; }

        public enum InfoType
        {
            NoModel=0,
            Tomography,
            Globular,
            Galaxy
        }
        public InfoType infoType { get; set; }

        public float dimension { get; set; }
        public float axisX { get; set; }
        public float axisY { get; set; }
        public float axisZ { get; set; }
        public float angle { get; set; }
        public override SkyObjectType type { get { return SkyObjectType.DeepSpace; } }
        /// <summary>
        /// Frames the object at twice its angular dimension.
        /// </summary>
        public override double TargetFov {get { return dimension * 2; }}
		
		/// <summary>
		/// Backing cache for MinVisibleKoef; zero means not yet computed.
		/// </summary>
		public float _minVisibleKoef;
        
        public float MinPixelSize {get { return _minPixelSize; }}
		
		#region IInfoObject implementation
		/// <summary>
		/// The first identifier is the tag and the second the type key, e.g. "Mtype3" for
		/// objectType 3.
		/// </summary>
		public string[] GetFactsIdentifiers()
		{
			return new string[]
			{
				tag, "Mtype"+objectType.ToString()
			};
		}
		
		public string GetFiguresKind()
		{
			return "dso";
		}
		
		public string GetValueForKey(string key)
		{
			// Unknown keys return null, and CONSTELLATION also returns null when no constellation
			// is set.
			switch (key) {
			case "RA": return FormatUtils.HourToString(ra);
			case "DEC": return FormatUtils.DegreeToString(dec, true);
			case "VISUAL_MAGNITUDE": return this.magnitude.ToString();
			case "AZM": return FormatUtils.DegreeToString(azm, true);
			case "ALT": return FormatUtils.DegreeToString(alt, true);
			case "CONSTELLATION": return constellation ==null ? null : Localization.Localize("name_" + constellation, "name");
			case "DISTANCE_FROM_SUN": return FormatUtils.FormatDistancePC(distance);
			case "DSO_TYPE": return Localization.Localize("Mtype"+objectType.ToString(), "name");
			default: break;
			}
			return null;
		}

		#endregion
		
		#region constants
		
		/// <summary>
		/// 20 points times the device pixel scale, so 40 at a scale of 2.
		/// </summary>
		private float _minPixelSize = 20 * Utils.PixelScale(1);
        private float MinVisibleKoef {
            get
            {
                // Computed on first use from dimension as it stands at that moment.
                if (_minVisibleKoef == 0)
                {
                    // This is the pixels-per-degree at which the object spans MinPixelSize; e.g.
                    // MinPixelSize 20 and dimension 0.5 give 40, so under 40 screen pixels per
                    // degree hides it.
                    _minVisibleKoef = MinPixelSize / dimension;
                }
                return _minVisibleKoef;
            }
        }
        #endregion

        public bool IsVisibleFunc(float pixelInDeg) 
        {
            // The cheap size cutoff runs first; only then does the viewer test the direction with
            // the pixel size.
            if (pixelInDeg < MinVisibleKoef) return false;
            return SkyCore.skyViewer.IsVisible(this.direction, this.PixelSize);
        }

        public bool IsFastVisible
        {
            get 
            {
                // A cone test only: true when the direction lies within the viewer's UniversalDot
                // cosine of the observer direction, whatever the size.
                return Vector3D.Dot(SkyCore.skyViewer.ObserverDirection, direction) >= SkyCore.skyViewer.UniversalDot;
            }
        }
        /// <summary>
        /// Pixels per degree of field of view; e.g. 1000 px over 50 degrees gives 20.
        /// </summary>
        public bool IsVisible { get { return IsVisibleFunc((float)SkyCore.skyViewer.Height / (float)SkyCore.skyViewer.FieldOfView); } }

        public float PixelSize
        {
            // E.g. 1000 px height, a 50 degree field and dimension 0.5 give 10 pixels.
            get { return SkyCore.skyViewer.Height / (float)SkyCore.skyViewer.FieldOfView * this.dimension; }
        }
		
		public string galleryTag { get { return tag; } }
        public bool Allowed3D { get{ return infoType!=InfoType.NoModel; } }

        public bool AtlasAvailability { get { return false; } }

        public List<string> Missions { get { return null; } }

		public override string Title
        {
            get
            {
                if (title == null)
                {
                    string key = "name_" + tag;
                    string t = Localization.Localize(key, "name");
                    // When localisation gives back the key itself or the tag, the plain tag
                    // becomes the title.
                    if (t == tag || t == key)
                    {
                        t = tag;
                    }
                    title = t;
                }
				return title;
            }
        }

		public override string Comment
        {
            get
            {
                if (comment == null)
                {
                    comment = Localization.Localize("Mtype" + objectType.ToString(), "name");
                }
				return comment;
            }
        }

        public override System.Collections.Generic.IList<string> Search
        {
            get 
            {
                if (search == null)
                {
                    search = new List<string>();
                    search.Add(Title);
                    search.Add(Comment);
                    search.Add(tag);

                    // Adds the bare number and a spaced form, so "M31" is also found as "31" and
                    // "M 31"; NGC tags get the same treatment.
                    if (tag.StartsWith("M"))
                    {
                        string m = tag.Substring(1);
                        search.Add(m);
                        search.Add("M " + m);
                    }
                    else if (tag.StartsWith("NGC"))
                    {
                        string ngc = tag.Substring(3);
                        search.Add(ngc);
                        search.Add("NGC " + ngc);
                    }
                }
                return search;
            }
        }

		public override UnityEngine.Texture Icon
		{
			get
			{ 
				// Loads the "@2x" icon when the pixel scale is 2 or more.
				string suffix = Utils.PixelScale(1) < 2 ? string.Empty : "@2x";
				return UnityEngine.Resources.Load("Textures/Interface/Search/DSO/" + tag + suffix) as UnityEngine.Texture; 
			}
		}
    }
}
