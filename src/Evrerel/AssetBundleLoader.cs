using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
	/// <summary>
	/// Loads one asset by name out of the bundle at a path. A bundle stays open while assets taken
	/// from it are in use and is unloaded with the last of them. The result is handed on through
	/// the Dispatcher, never from inside the call.
	/// </summary>
	public static class AssetBundleLoader
	{
		private static readonly IdentifiedRefCounting<string, AssetBundle> _bundles = new IdentifiedRefCounting<string, AssetBundle>();
		private static readonly Dictionary<Object, string> _assetBundlePaths = new Dictionary<Object, string>();

		public static void LoadAsset<T>(string path, string name, Action<T> callback) where T : Object
		{
			AssetBundle cached = _bundles.GetCachedObj(path);
			if (cached != null)
			{
				TakeAsset(cached, path, name, callback);
				return;
			}

			LoadManager.LoadAsset(path, (bundle) =>
			{
				if (bundle == null)
				{
					Dispatcher.Add(() => callback(null));
					return;
				}
				// Another load of the same bundle may have opened it meanwhile.
				cached = _bundles.GetCachedObj(path);
				if (cached != null && cached != bundle)
				{
					bundle.Unload(false);
					bundle = cached;
				}
				TakeAsset(bundle, path, name, callback);
			});
		}

		private static void TakeAsset<T>(AssetBundle bundle, string path, string name, Action<T> callback) where T : Object
		{
			T asset = bundle.LoadAsset<T>(name);
			if (asset != null)
			{
				_bundles.IncrementRefCount(path, bundle);
				_assetBundlePaths[asset] = path;
			}
			else if (_bundles.GetCachedObj(path) == null)
			{
				bundle.Unload(true);
			}
			Dispatcher.Add(() => callback(asset));
		}

		public static void UnloadAsset<T>(T asset) where T : Object
		{
			string path;
			if (asset == null || !_assetBundlePaths.TryGetValue(asset, out path))
				return;
			_assetBundlePaths.Remove(asset);
			AssetBundle bundle = _bundles.GetCachedObj(path);
			if (_bundles.DecrementRefCount(path) == 0)
				bundle.Unload(true);
		}
	}
}
