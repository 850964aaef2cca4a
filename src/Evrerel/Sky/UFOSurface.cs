/*
 * Points the UFO prefab loader at a folder built from the path prefix, the object's type and its
 * name. It reads Performance resources when streaming assets are used and Normal resources
 * otherwise.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Sky
{
	public class UFOSurface : PrefabSurface
	{
		protected override void ConfigureLoader()
		{
			prefabLoader.LoadingComplete = LoadingComplete;

			var resourcePathPrefix = PathManager.UFOSurfacePathPrefix();
			var loadFromStreamingAssets = PathManager.UseStreamingAssets();
			var resourceSourceType = loadFromStreamingAssets ? ResourceSourceType.Performance : ResourceSourceType.Normal;
			prefabLoader.sourceType = resourceSourceType;
			prefabLoader.sourcePath = Path.Combine(resourcePathPrefix, Path.Combine(solarObject.TypeIdentifier, solarObject.name));
		}
	}
}
