using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
	/// <summary>
	/// Loads from the Resources folder without a type; the caller checks what it got. The result
	/// is handed on through the Dispatcher, never from inside the call.
	/// </summary>
	public static class UnityResourcesLoader
	{
		public static void LoadAsync(string path, Action<Object> callback)
		{
			ResourceRequest request = Resources.LoadAsync<Object>(path);
			Dispatcher.Add(() => { callback(request.asset); });
		}

		public static void Unload(Object asset)
		{
			Resources.UnloadAsset(asset);
		}
	}
}
