/*
 * Sky object that stands for a whole category in search. Its name doubles as its tag, its title is
 * localized lazily, its icon is chosen by category, and its magnitude is a fixed value.
 */
using UnityEngine;
using System;
using Evrerel.Sky;

public class SearchObjectGroup : SkyObject {
	private SkyObjectType _type;
	
	public SearchObjectGroup(string name, SkyObjectType t) {
		this.name = name;
		_type = t;
	}
	
	public override SkyObjectType type {
		get {
			return _type;
		}
	}

	public override string tag {
		get {
			return name;
		}
	}

	public override string Title {
		get {
			if (title == null) {
				// Localized once and cached in title.
				title = Localization.Localize(tag, "name");
			}
			return title;
		}
	}

	public override Texture Icon {
		get {
			// "@2x" is used when the pixel scale is at least 2; satellite and mission icons ignore
			// it.
			string sufix = Utils.PixelScale(1) >= 2f ? "@2x" : string.Empty; 
			if( type == SkyObjectType.Asteroid ) {
				return Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + sufix) as Texture;
			} else if ( type == SkyObjectType.Comet ) {
				return Resources.Load("Textures/Interface/Search/Other/Comet" + sufix) as Texture;
			} else if( type == SkyObjectType.Dwarf ) {
				return Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + sufix) as Texture;
			} else if( type == SkyObjectType.MeteorShower ) {
				return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + sufix) as Texture;
			} else if( type == SkyObjectType.Satellite ) {
				return Resources.Load("Textures/Interface/Search/Other/Satellites") as Texture;
			} else if (type == SkyObjectType.Mission) {
				return Resources.Load("Textures/Interface/Search/Missions/Mission") as Texture;
			}else if( type == SkyObjectType.UFO ) {
				// UFO groups whose name starts with "UNLOCK" get no icon.
				if (name.StartsWith("UNLOCK")) {
					return null;
				}
				return Resources.Load("Textures/Interface/Search/Other/Search" + sufix) as Texture;
			}
			return null;
		}
	}

	public override float GetMagnitude (SkyObject sun, double JD, INavigator navigator)
	{
		// Returns the same constant whatever the arguments.
		return 99.9f;
	}
}
