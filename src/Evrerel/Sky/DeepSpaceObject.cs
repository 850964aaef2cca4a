/*
 * Represents a deep-sky catalogue object loaded from a SQLite table, and supplies its info panel
 * fields, search terms and icon. Its angular dimension sets the framing field of view, and with a
 * minimum on-screen pixel size it sets how visible the object is. The numeric objectType becomes
 * an "Mtype" key, used for facts, the localized type name and the Comment. Title, Comment and
 * Search are computed on first access and cached.
 */
using UnityEngine;
using SQLite;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class DeepSpaceObject : StaticObject, IInfoObject
    {
        /// <summary>
        /// Chooses the 3D presentation. NoModel turns off Allowed3D.
        /// </summary>
        public enum InfoType
        {
            NoModel = 0,
            Tomography = 1,
            Globular = 2,
            Galaxy=3,
        }
        public  DeepSpaceObject ()
		{
        }

		/// <summary>
		/// Numeric category joined to "Mtype" to build localization and fact keys. For example, 3
		/// becomes "Mtype3".
		/// </summary>
		public int objectType { get; set; }

        public InfoType infoType { get; set; }

		public float dimension { get; set; }

		public float axisX { get; set; }
		public float axisY { get; set; }
		public float axisZ { get; set; }
		public float angle { get; set; }

        public override SkyObjectType type {
			get {
				return SkyObjectType.DeepSpace;
			}
		}

		public override double targetFov {
			get {
                      // Frames the object at twice its dimension, leaving room around it.
                      return dimension * 2;
			}
		}
		

        public float MinPixelSize
        {
            get
            {
                return _minPixelSize;
            }
        }
        /// <summary>
        /// Set once per instance when it is built, from the pixel scale at that moment.
        /// </summary>
        float _minPixelSize = 20 * Utils.PixelScale(1);

        float _minVisibleKoef;
		public float MinVisibleKoef {
			get {
				// Zero means not computed yet. The ratio is computed on first read and kept, so
				// later changes to dimension are not reflected.
				if (_minVisibleKoef == 0) {
					// Pixels per unit of dimension. With a minimum of 40 px and dimension 8, the
					// value is 5.
					_minVisibleKoef = MinPixelSize / dimension;
				}
				return _minVisibleKoef;
			}
		}
      
		public string[] GetFactsIdentifiers ()
		{
			// Returns the object's own facts key, followed by its type's shared facts key.
			return new string[]{ tag, "Mtype" + objectType.ToString () };
		}

        public string GetFiguresKind()
        {
            return "dso";
        }

        public string GetInfographicsKind()
        {
            return null;
        }

        public string GetValueForKey (string key, double JD, SkyObject sun, INavigator navigator)
		{
			if (key == "RA")
				return FormatUtils.HourToString (ra);
			else if (key == "DEC")
				return FormatUtils.DegreeToString (dec, true);
			else if (key == "VISUAL_MAGNITUDE")
				return magnitude.ToString ();
			else if (key == "AZM")
				return FormatUtils.DegreeToString (GetAzimuth (JD, navigator), true);
			else if (key == "ALT")
				return FormatUtils.DegreeToString (GetAltitude (JD, navigator), true);
			else if (key == "CONSTELLATION")
				return constellation != null ? Localization.Localize ("name_" + constellation, "name") : null;
			else if (key == "DISTANCE_FROM_SUN")
				return FormatUtils.FormatDistancePC (distance);
			else if (key == "DSO_TYPE")
				return Localization.Localize ("Mtype" + objectType.ToString (), "name");
			else
				return null;
		}

        public string galleryTag
        {
            get { return tag; }
        }

        public bool Allowed3D {
            get
            {
                return (infoType != InfoType.NoModel);
            }
        }

        public bool AtlasAvailability
        {
            get { return false; }
        }

        public List<string> Missions
        {
            get { return null; }
        }

        public override string Title
        {
            get
            {
                if (this.title == null)
                {
                    var locIdentifier = "name_" + this.tag;
                    var title = Localization.Localize(locIdentifier, "name");
                    // Falls back to the raw tag when localization returns the key or the tag
                    // itself, so the title is never the bare "name_" key.
                    this.title = (title == this.tag || title == locIdentifier) ? this.tag : title;
                }
                return this.title;
            }
        }

        public override string Comment
        {
            get
            {
                if (this.comment == null)
                {
                    // Any objectType gets a comment, the localized type name, even when no
                    // translation exists.
                    this.comment = Localization.Localize("Mtype" + this.objectType, "name");
                }
                return comment;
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
                    this.search.Add(Comment);
                    // The raw tag is searchable as well as the localized title, so catalogue
                    // designations still match.
                    this.search.Add(tag);
                    this.search.Add(Localization.Localize("SEARCH_SECTION_DSO"));
                }
                return this.search;
            }
        }

        public override Texture Icon
        {
            get
            {
                // Chooses the @2x icon on screens with a pixel scale of 2 or more, and returns
                // null when the resource is missing or is not a Texture.
                var _2x = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                var icon = Resources.Load("Textures/Interface/Search/DSO/" + tag + _2x) as Texture;
                return icon;
            }
        }
    }
}
