/*
 * Describes a constellation as a sky object loaded through SQLite, exposing where its figure image
 * sits, its size on screen, how it fades with zoom, and the values the info panel asks for by key.
 * The scene radius is scale times a multiplier. TargetFov and PixelSize are both derived from that
 * radius, and ScaleBrightness compares TargetFov with the viewer's current field of view. Comment
 * and Search are computed on first read and kept in inherited fields.
 */
using SQLite;
using Evrerel.Lib;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

namespace Evrerel.StarWalk
{
	public class Constellation : SkyObject, IInfoObject
	{
		public string latinName { get; set; }
		
		public int numberOfStars { get; set; }
		
		public float scale { get; set; }
		
		public float imageRa { get; set; }
		
		public float imageDec { get; set; }
		
		public float angle { get; set; }
		
		public string model { get; set; }

		/// <summary>
		/// Not stored; it is recomputed from imageRa and imageDec on every read.
		/// </summary>
		[Ignore]
		public Vector3D imageDirection
		{
			get
			{
				return SkyUtils.RaDecToWorld(imageRa, imageDec);
			}
		}

		[Ignore]
		public float brightness {get; set;}

		public override SkyObjectType type
		{
			get { return SkyObjectType.Constellation; }
		}

		/// <summary>
		/// Magnitude is fixed at 10 and writes are discarded, so no loaded or assigned value
		/// changes it.
		/// </summary>
		[Ignore]
		public override float magnitude
		{
			get { return 10f; }
			set { }
		}

		public double RadiusInScene
		{
			get { return this.scale * ConstellationGameObject.MagicScaleMultiplyier; }
		}

		public override double TargetFov
		{
			get
			{
				// Aspect factor of 1.5 times the long screen side over the short one; for example,
				// 1920x1080 gives 1.5*1920/1080 ≈ 2.67.
				double pixelSize = 1.5 * System.Math.Max(Screen.width, Screen.height) / System.Math.Min(Screen.width, Screen.height);
				// Full angle in degrees covered by pixelSize times the radius at the
				// constellation's scene distance, via atan2 and conversion from radians.
				double targetFov = 2 * System.Math.Atan2(pixelSize * this.RadiusInScene, ConstellationGameObject.MagicDistance) * 180 / System.Math.PI;
				return targetFov;
			}
		}
		
		public float PixelSize
		{
			get { return SkyUtils.PixelSizeByRadius(SkyCore.skyViewer.Height, SkyCore.skyViewer.Tan, this.RadiusInScene, ConstellationGameObject.MagicDistance); }
		}
		
		public bool IsVisible
		{
			get 
			{ 
				// A constellation shown by the info camera in info mode counts as visible even
				// when the sky viewer would not show it.
				return (States.isInfoMode && SkyCore.infoCamera.skyObject == this) ||
							 SkyCore.skyViewer.IsVisible(this.direction, this.PixelSize); 
			}
		}
		
		public string[] GetFactsIdentifiers()
		{
			return new string[]{this.tag};
		}
		
		public string GetFiguresKind()
		{
			return "constellation";
		}

		public string GetValueForKey(string key)
		{
			if (key == "RA")
				return FormatUtils.HourToString(this.ra);
			
			if (key == "DEC")
				return FormatUtils.DegreeToString(this.dec, true);
			
			if (key == "VISUAL_MAGNITUDE")
				return this.magnitude.ToString();
			
			if (key == "AZM")
				return FormatUtils.DegreeToString(this.azm, true);
			
			if (key == "ALT")
				return FormatUtils.DegreeToString(this.alt, true);
			
			if (key == "CONSTELLATION_LATIN_NAME")
				return Localization.Localize(this.latinName);
			
			if (key == "CONSTELLATION_STAR_COUNT")
				return this.numberOfStars.ToString();

			// Keys not listed above yield null.
			return null;
		}

		public string galleryTag
		{
			get { return this.tag; } 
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
					string key = "syn_" + this.tag;
					string value = Localization.Localize(key, "name");
					
					// Localized text equal to the key is treated as having no synonym, so null is
					// stored and the lookup runs again on the next read.
					this.comment = key == value ? null : value;
				}
				
				return this.comment;
			}
		}

		public override IList<string> Search
		{
			get
			{
				// Built once, so later changes to Title or Comment do not show up in the list.
				if (this.search == null)
				{
					this.search = new List<string>();
					this.search.Add(this.Title);
					
					string comment = this.Comment;
					if (comment != null)
					{
						this.search.Add(comment);
					}
				}
				
				return this.search;
			}
		}

		public override Texture Icon
		{
			get
			{
				// Picks the @2x texture variant when the pixel scale of 1 is 2 or more.
				string img = (Utils.PixelScale(1) >= 2) ? "@2x" : string.Empty;
				return Resources.Load("Textures/Interface/Search/Constellations/" + this.tag + img) as Texture;
			}
		}

		public float ScaleBrightness
		{
			get
			{
				double maxFov = this.TargetFov;
				double midFov = maxFov / 1.5;
				double minFov = maxFov / 3;
				double curFov = SkyCore.skyViewer.UniversalFieldOfView;
				// Yields 0 at or below a third of TargetFov and rises linearly to 1 at two thirds
				// of it. For example, TargetFov 60 gives min 20 and mid 40, so a current FOV of 30
				// gives 0.5 and 50 clamps to 1.
				return Mathf.Clamp01((float)((curFov - minFov) / (midFov - minFov)));
			}
		}
	}
}
