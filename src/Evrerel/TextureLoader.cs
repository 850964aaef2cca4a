/*
 * Loads textures through a hidden, persistent MonoBehaviour that runs the downloads as coroutines.
 * Static entry points queue requests under a lock, and the component's Update starts a coroutine
 * for each queued request and then empties the queue. Each request either loads a texture directly
 * from a path or loads a named asset from an asset bundle. A separate static helper builds a
 * mipmapped texture from numbered Resources assets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Evrerel
{
	public class TextureLoader : MonoBehaviour
    {
		/// <summary>
		/// A null name marks a plain texture request, and a non-null name marks a bundle request
		/// that uses completeBundle.
		/// </summary>
		private struct PathObject
		{
			public string path;
			public string name;

			public CompleteDelegate complete;
			public CompleteBundleDelegate completeBundle;

			public PathObject(string path, CompleteDelegate complete)
			{
				this.path = path;
				this.complete = complete;
				this.name = null;
				this.completeBundle = null;
			}

			public PathObject(string path, string name, CompleteBundleDelegate complete)
			{
				this.path = path;
				this.complete = null;
				this.completeBundle = complete;
				this.name = name;
			}
		}

		public delegate void CompleteDelegate(Texture2D texture);
		public delegate void CompleteBundleDelegate(Texture2D texture, AssetBundle bundle);

		private static TextureLoader instance = null;
		private static Queue<PathObject> actions;

		/// <summary>
		/// This must run before Add, because it creates the queue that Add locks on and fills.
		/// </summary>
		private static void Instantiate()
		{
			if (instance == null)
				{
					var gameObject = new GameObject("[TextureLoader]");
					DontDestroyOnLoad(gameObject);
					gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
					instance = gameObject.AddComponent<TextureLoader>();
					actions = new Queue<PathObject>();
				}
		}

		public static void LoadTexture(string path, CompleteDelegate complete)
		{
			// Only a definite false stops here. A null or true result goes on to queue the
			// request.
			bool? exist = Utils.IsFileExists(path, () => { complete(null); });
			if(null != exist && false == exist)
			{
				return;
			}
			Instantiate();
			path = Utils.AddAssetBundlePrefix(path);
			Add(path, complete);
		}

		/// <summary>
		/// Skips the existence check and the asset-bundle prefix, so the path is loaded exactly as
		/// given.
		/// </summary>
		public static void LoadTextureDirect(string path, CompleteDelegate complete)
		{
			Instantiate();
			Add(path, complete);
		}

		public static void LoadTextureFromBundle(string path, string name, CompleteBundleDelegate complete)
		{
			bool? exist = Utils.IsFileExists(path, () => { complete(null, null); });
			if(null != exist && false == exist)
			{
				return;
			}
			Instantiate();
			path = Utils.AddAssetBundlePrefix(path);
			Add(path, name, complete);
		}

		private static void Add(string path, CompleteDelegate complete)
		{
			lock (actions)
				actions.Enqueue(new PathObject(path, complete));
		}

		private static void Add(string path, string name, CompleteBundleDelegate complete)
		{
			lock (actions)
				actions.Enqueue(new PathObject(path, name, complete));
		}

		IEnumerator Load(string path, CompleteDelegate complete)
		{
			WWW www = new WWW(path);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				complete(www.texture);
			}
			else
			{
				complete(null);
			}
		}

		/// <summary>
		/// A failed download, or one that yields no bundle, reports (null, null). Otherwise the
		/// named asset is loaded asynchronously and passed to the callback together with the opened
		/// bundle.
		/// </summary>
		IEnumerator LoadFromBundle(string path, string name, CompleteBundleDelegate complete)
		{
			WWW www = new WWW(path);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				AssetBundle bundle = www.assetBundle;
				if (bundle == null)
				{
					complete(null, null);
					yield break;
				}

				AssetBundleRequest request = bundle.LoadAssetAsync(name);
				yield return request;
				
				complete(request.asset as Texture2D, bundle);
			}
			else
			{
				complete(null, null);
			}
		}

		void Update()
		{
			// The queue is null until the first request creates the instance.
			if (actions == null) return;

			lock (actions)
			{
				foreach (var pathObject in actions)
				{
					if (pathObject.name == null)
					{
						StartCoroutine(Load(pathObject.path, pathObject.complete));
					}
					else
					{
						StartCoroutine(LoadFromBundle(pathObject.path, pathObject.name, pathObject.completeBundle));
					}
				}
				// Clearing inside the same lock means requests queued during the pass are not
				// lost.
				actions.Clear();
			}
		}

		/// <summary>
		/// Loads pathPrefix+"0", pathPrefix+"1", and so on until one is missing. The last one found
		/// becomes mip level 0 and sets the texture's size. With tex0 to tex2, tex2 is level 0,
		/// tex1 is level 1 and tex0 is level 2.
		/// </summary>
		public static Texture2D LoadMipMapedTexture(string pathPrefix)
		{
			// find mip-map levels count
			int levelsCount = 0;
			var levels = new List<Texture2D>();

			while (true)
			{
				var level = Resources.Load(pathPrefix + levelsCount) as Texture2D;
				if (level == null)
				{
					break;
				}
				
				levels.Add(level);
				levelsCount++;
			}

			// create our new Texture out of each mip-map level
			var texture = new Texture2D(levels[levels.Count - 1].width, levels[levels.Count - 1].height, TextureFormat.RGBA32, true);

			// set each mip-map level in our Texture.
			for (int level = 0; level != levelsCount; level++)
			{
				var pixels = levels[levels.Count - level - 1].GetPixels(0);
				texture.SetPixels(pixels, level);
			}

			// set filter type as required and apply changes
			texture.filterMode = FilterMode.Trilinear;
			// Apply(false, false) keeps the mip levels set above instead of regenerating them, and
			// leaves the texture readable.
			texture.Apply(false,false);

			// unload all assets used as mip-map levels as we won't be needing them anymore.
			foreach (var level in levels)
			{
				// The pixels have already been copied, so the source assets can be released.
				Resources.UnloadAsset(level);
			}

			return texture;
		}
	}
}
