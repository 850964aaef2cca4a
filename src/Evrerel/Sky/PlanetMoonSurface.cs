/*
 * Picks where a planet's moon loads its mesh and textures from. The mesh uses the default planet
 * assets unless the model is Custom and Unlocker.LoadDefaultAssets is false. The textures use the
 * defaults only when Unlocker.LoadDefaultAssets is true. Default assets come as Performance from
 * Planets/Default; otherwise the loader reads Normal resources from a PlanetMoons folder named by
 * the object's tag.
 */
using System.IO;

namespace Evrerel.Sky
{
	public class PlanetMoonSurface : SolidSurface
	{
		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();
			
			var resourcePathPrefix = PathManager.SmallSurfacePathPrefix();
			bool useDefaultAssets = solarObject.ObjectModelType != ModelType.Custom || Unlocker.LoadDefaultAssets();
			lodLoader.meshType = useDefaultAssets ? ResourceSourceType.Performance : ResourceSourceType.Normal;
			lodLoader.meshPath = useDefaultAssets ? Path.Combine("Planets", "Default") : Path.Combine(resourcePathPrefix, Path.Combine("PlanetMoons", solarObject.tag));
			
			bool useDefaultResources = Unlocker.LoadDefaultAssets();
			lodLoader.texturesType = useDefaultResources ? ResourceSourceType.Performance : ResourceSourceType.Normal;
			lodLoader.texturesPath = useDefaultResources ? Path.Combine("Planets", "Default") : Path.Combine(resourcePathPrefix, Path.Combine("PlanetMoons", solarObject.tag));
		}
	}
}
