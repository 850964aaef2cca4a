/*
 * A lazily created singleton that maps surface type names to prefab resource paths and caches the
 * loaded prefabs. It also exposes surfaceModes, which lists the surface names used by each display
 * mode. GetSurfacePrefab calls Resources.Load only the first time a name is requested and caches
 * the result. Unknown names and failed loads are cached as null, so later calls never retry, and a
 * null result is logged on every request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
	public class SurfaceLoader
	{
		/// <summary>
		/// Created on first access to Instance.
		/// </summary>
		private static SurfaceLoader instance;

		private Dictionary<string, string> resourcePaths;
		private Dictionary<string, GameObject> prefabs;

		private SurfaceLoader()
		{
			resourcePaths = new Dictionary<string, string>();
			prefabs = new Dictionary<string, GameObject>();

			// Keys are the names GetSurfacePrefab accepts; each value is a path relative to a
			// Resources folder.
			resourcePaths["Atlas"] = "Prefabs/Solar/Surface/AtlasSurface";
			resourcePaths["BumpCloud"] = "Prefabs/Solar/Surface/BumpCloudsSurface";
			resourcePaths["Bump"] = "Prefabs/Solar/Surface/BumpSurface";
			resourcePaths["Comet"] = "Prefabs/Solar/Surface/CometSurface";
			resourcePaths["CometPointTail"] = "Prefabs/Solar/Surface/CometPointTailSurface";
			resourcePaths["FakeLand"] = "Prefabs/Solar/Surface/FakeLandSurface";
			resourcePaths["Interior"] = "Prefabs/Solar/Surface/InteriorSurface";
			resourcePaths["Mission"] = "Prefabs/Solar/Surface/MissionSurface";
			resourcePaths["Moon"] = "Prefabs/Solar/Surface/MoonSurface";
            resourcePaths["Panorama"] = "Prefabs/Solar/Surface/PanoramaSurface";
			resourcePaths["Point"] = "Prefabs/Solar/Surface/PointSurface";
			resourcePaths["Ring"] = "Prefabs/Solar/Surface/RingSurface";
			resourcePaths["Shadow"] = "Prefabs/Solar/Surface/ShadowSurface";
			resourcePaths["Small"] = "Prefabs/Solar/Surface/SmallSurface";
			resourcePaths["Solid"] = "Prefabs/Solar/Surface/SolidSurface";
			resourcePaths["Sun"] = "Prefabs/Solar/Surface/SunSurface";
			resourcePaths["HD"] = "Prefabs/Solar/Surface/HDSurface";
			resourcePaths["Missions"] = "Prefabs/Solar/Surface/MissionsSurface";
            resourcePaths["Saturn"] = "Prefabs/Solar/Surface/SaturnSurface";
            resourcePaths["Uranus"] = "Prefabs/Solar/Surface/UranusSurface";
            resourcePaths["PlanetMoon"] = "Prefabs/Solar/Surface/PlanetMoonSurface";
            resourcePaths["UFO"] = "Prefabs/Solar/Surface/UFOSurface";
            resourcePaths["OrbitalReflector"] = "Prefabs/Solar/Surface/OrbitalReflectorSurface";

			surfaceModes = new Dictionary<string, List<string>>();
			// Mode lists hold surface names such as "Main", which has no path entry in
			// resourcePaths.
			surfaceModes["BaseMode"] = new List<string>() { "Main" };
			surfaceModes["AtlasMode"] = new List<string>() { "Main", "Atlas", "HD" };
			surfaceModes["InteriorMode"] = new List<string>() { "Interior" };
			surfaceModes["MissionsMode"] = new List<string>() { "Main", "Missions" };
		}

		public static SurfaceLoader Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SurfaceLoader();
				}
				return instance;
			}
		}

		/// <summary>
		/// The getter returns the live dictionary, so callers can change the mode lists.
		/// </summary>
		public Dictionary<string, List<string>> surfaceModes { get; private set; }

		public GameObject GetSurfacePrefab(string name)
		{
			if (!prefabs.ContainsKey(name))
			{
				if (resourcePaths.ContainsKey(name))
				{
					prefabs[name] = Resources.Load(resourcePaths[name]) as GameObject;
				}
				else
				{
					// Names without a path are cached as null, so each name is looked up only
					// once.
					prefabs[name] = null;
				}
			}

			// This check runs on every call, so a cached null is logged each time it is requested.
			if (prefabs[name] == null)
			{
				Debug.Log("NULL is " + name);
			}

			return prefabs[name];
		}
	}
}
