/*
 * A sky object that stands for a named group in search rather than one body. Its category is fixed
 * at construction and its tag is its name. Its title is localized from that tag on first read and
 * then cached. Its icon is loaded from resources by category, using the "@2x" texture when pixel
 * scale is at least 2. Magnitude always reads 99.9, and writes to it are ignored.
 */
using System;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class SearchObjectGroup : SkyObject
	{
		SkyObjectType _type;
		
		public SearchObjectGroup(string name, SkyObjectType t)
		{
			this.name = name;
			_type = t;
		}

        public override SkyObjectType type
        {
            get { return _type; }
        }

        public override string tag
        {
            get { return name; }
        }

		public override string Title
		{
			get
			{
				if (title == null)
				{
					title = Localization.Localize(tag, "name");
				}
				
				return title;
			}
		}
		
		public override Texture Icon
		{
			get
			{
				string suffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
				
				if (type == SkyObjectType.Asteroid)
				{
					return Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + suffix) as Texture;
				}
				else if (type == SkyObjectType.Comet)
				{
					return Resources.Load("Textures/Interface/Search/Other/Comet" + suffix) as Texture;
				}
				else if (type == SkyObjectType.Dwarf)
				{
					return Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + suffix) as Texture;
				}
				else if (type == SkyObjectType.MeteorShower)
				{
					return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + suffix) as Texture;
				}
				else if (type == SkyObjectType.Satellite)
				{
					return Resources.Load("Textures/Interface/Search/Other/Satellites") as Texture;
				}
				else if (type == SkyObjectType.None)
				{
					// Group names that start with "UNLOCK" get no icon.
					return name.StartsWith("UNLOCK") ? null : Resources.Load("Textures/Interface/Search/Other/Search" + suffix) as Texture;
				}
				
				return null;
			}
		}
		
		public override float magnitude
		{
			get
			{
				return 99.9f; 
			}
			
			set
			{
			}
		}
	}
}
