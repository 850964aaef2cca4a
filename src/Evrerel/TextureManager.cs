/*
 * Loads textures by base path and size, trying each known extension in turn, and shares them among
 * callers. GetTexture answers from the reference-counted cache, joins a load already under way for
 * the same key, or starts a new load; every waiting callback gets the same result. Callers take
 * ownership with AddRef and give it up with RemoveRef, which destroys the texture when its count
 * falls to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
	/// <summary>
	/// Texture files by path (given without extension) and desired size: a texture is read once,
	/// shared while referenced and destroyed with its last reference.
	/// </summary>
	public class TextureManager
	{
		private static TextureManager instance;

		public static TextureManager Instance
		{
			get
			{
				if (instance == null)
					instance = new TextureManager();
				return instance;
			}
		}

		// Texture file formats in the order they are looked for.
		private static readonly string[] Extensions = { ".pvr", ".png", ".jpg", ".jpeg" };

		private readonly IdentifiedRefCounting<string, Texture> _textures = new IdentifiedRefCounting<string, Texture>();
		private readonly Dictionary<string, List<Action<Texture>>> _pending = new Dictionary<string, List<Action<Texture>>>();

		/// <summary>
		/// Size only separates cache entries, e.g. ("earth", 512) gives "earth@512"; it is never
		/// passed to the loader.
		/// </summary>
		private static string Key(string name, int desiredSize)
		{
			return name + "@" + desiredSize;
		}

		public bool FileExists(string path)
		{
			return Utils.IsFileExists(path);
		}

		public void GetTexture(string name, int desiredSize, Action<Texture> callback)
		{
			string key = Key(name, desiredSize);
			Texture cached = _textures.GetCachedObj(key);
			if (cached != null)
			{
				callback(cached);
				return;
			}

			List<Action<Texture>> waiting;
			// A request for a key that is already loading just queues its callback, so the file is
			// read once however many callers ask for it.
			if (_pending.TryGetValue(key, out waiting))
			{
				waiting.Add(callback);
				return;
			}
			waiting = new List<Action<Texture>> { callback };
			_pending[key] = waiting;

			string file = null;
			string localName = name.StartsWith("file://") ? name.Substring("file://".Length) : name;
			foreach (string extension in Extensions)
			{
				if (Utils.IsFileExists(localName + extension))
				{
					file = name + extension;
					break;
				}
			}

			TextureLoader.CompleteDelegate done = (texture) =>
			{
				_pending.Remove(key);
				foreach (var action in waiting)
					action(texture);
			};
			// When no extension matches, every waiting callback gets null at once and the key
			// stops pending. GetTexture adds no reference itself; callers must call AddRef.
			if (file == null)
				done(null);
			else
				TextureLoader.LoadTextureDirect(Utils.AddFileScheme(file), done);
		}

		public void AddRef(string name, int desiredSize, Texture texture)
		{
			_textures.IncrementRefCount(Key(name, desiredSize), texture);
		}

		public void RemoveRef(string name, int desiredSize)
		{
			string key = Key(name, desiredSize);
			// The texture is fetched before the count drops, so it is at hand to destroy when the
			// last reference goes.
			Texture texture = _textures.GetCachedObj(key);
			if (_textures.DecrementRefCount(key) == 0 && texture != null)
				Object.Destroy(texture);
		}
	}
}
