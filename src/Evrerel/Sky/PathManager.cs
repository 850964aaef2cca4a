using System.IO;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// Folders of the store's content: in builds that ship it, relative paths that the loader
	/// finds in the streaming assets; otherwise the working directory, the store's storage folder
	/// in the persistent data.
	/// </summary>
	public static class PathManager
	{
		// StoreEntry.StorageDirName
		private const string StorageDirName = "Storage";

		private static string StoreItemPath(string storeId)
		{
			string path = Path.Combine(StorageDirName, storeId);
			return UseStreamingAssets() ? path : Path.Combine(Utils.persistentDataPath, path);
		}

		public static bool UseStreamingAssets()
		{
			return Directory.Exists(Path.Combine(Application.streamingAssetsPath, StorageDirName));
		}

		public static string SmallSurfacePathPrefix()
		{
			return StoreItemPath("SWStore.ExtSS");
		}

		public static string CometSurfacePathPrefix()
		{
			return StoreItemPath("SWStore.ExtSS");
		}

		public static string UFOSurfacePathPrefix()
		{
			return StoreItemPath("SWStore.ExtSS");
		}

		public static string FakelandSurfacePathPrefix(SolarObject solarObject)
		{
			return StoreItemPath("SWStore.PlanetsUpgrade");
		}

		public static string InteriorSurfacePathPrefix()
		{
			return StoreItemPath("SWStore.PlanetsUpgrade");
		}

		public static string DSOPathPrefix()
		{
			return StoreItemPath("SWStore.DSO");
		}

		public static string SatelliteModelPathPrefix()
		{
			return StoreItemPath("SWStore.Satellites");
		}
	}
}
