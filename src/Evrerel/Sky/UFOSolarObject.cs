/*
 * Describes a UFO sky object with a custom model, giving its type identifier, id-based tag, icon,
 * localized comment and figures kind.
 */
namespace Evrerel.Sky
{
	public class UFOSolarObject : Evrerel.Sky.SolarObject
	{
		public UFOSolarObject (int id, string name, BaseSolarObject baseObject)
		: 		base(id, SkyObjectType.UFO, name, baseObject, false)
		{
			ObjectModelType = ModelType.Custom;
		}

		public override string TypeIdentifier {
			get { return "UFOs"; }
		}

		public override string tag {
			get { return id.ToString(); }
		}

		public override UnityEngine.Texture Icon {
			get {
				string icon = null;
				// The icon path is the object name plus "@2x" when Utils.PixelScale(1) is at least
				// 2; e.g. name "A" at scale 2 loads "Textures/Interface/Search/UFOs/A@2x".
				if (Utils.PixelScale (1) >= 2)
					icon = "@2x";
				else
					icon = "";
				return UnityEngine.Resources.Load("Textures/Interface/Search/UFOs/" + name + icon) as UnityEngine.Texture;
			}
		}

		public override string Comment {
			// The localization key ends with the numeric id, so each UFO reads its own entry from
			// the "info" table.
			get { return Localization.Localize("MISSION_TYPE_TAG_VALUE_" + id, "info"); }
		}

		public override string GetFiguresKind () { return "mission"; }
	}
}
