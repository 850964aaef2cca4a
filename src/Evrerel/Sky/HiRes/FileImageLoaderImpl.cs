/*
 * Loads image files into textures in two phases keyed by an int index. LoadImageData decodes the
 * file into a temporary texture and reports its width, height and format to the data callback.
 * LoadTexture later copies that temporary into the caller's texture, destroys it and notifies the
 * texture callback. Callbacks must be registered before a phase completes, and after Destroy the
 * pending results for that index are dropped.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
	/// <summary>
	/// Image files read into textures by the engine: the file is read on the background queue and
	/// decoded on the main thread; both callbacks come through the Dispatcher.
	/// </summary>
	class FileImageLoaderImpl : IImageLoaderImpl
	{
		private readonly Dictionary<int, OnImageDataLoadedCallback> _onDataLoaded = new Dictionary<int, OnImageDataLoadedCallback>();
		private readonly Dictionary<int, OnImageTextureLoadedCallback> _onTextureLoaded = new Dictionary<int, OnImageTextureLoadedCallback>();
		private readonly Dictionary<int, Texture2D> _images = new Dictionary<int, Texture2D>();

		public void LoadImageData(int index, string textureName)
		{
			BackgroundWorkQueue.MainQueue.EnqueueWork(() =>
			{
				// A missing file gives null data, which is reported later as a failure.
				byte[] data = File.Exists(textureName) ? File.ReadAllBytes(textureName) : null;
				Dispatcher.Add(() =>
				{
					OnImageDataLoadedCallback callback;
					// With no data callback for the index, nothing is decoded and no texture is
					// created.
					if (!_onDataLoaded.TryGetValue(index, out callback))
						return;
					// The 2 by 2 size is only a start; LoadImage resizes the texture to the image,
					// and the format reported is the texture's format after loading.
					var image = new Texture2D(2, 2, TextureFormat.RGB24, false);
					if (data == null || !image.LoadImage(data))
					{
						Object.Destroy(image);
						// Failure is reported as a width, height and format of 0.
						callback(index, 0, 0, 0);
						return;
					}
					_images[index] = image;
					callback(index, image.width, image.height, (int)image.format);
				});
			});
		}

		public void LoadTexture(int index, Texture2D texture)
		{
			// Requires an earlier successful data load for this index; otherwise the indexer
			// throws KeyNotFoundException. The caller's texture should match the reported size,
			// since all pixels are copied in one call.
			Texture2D image = _images[index];
			_images.Remove(index);
			texture.SetPixels(image.GetPixels());
			texture.Apply();
			Object.Destroy(image);
			// The copy happens now, but the notification is queued on the Dispatcher.
			Dispatcher.Add(() =>
			{
				OnImageTextureLoadedCallback callback;
				if (_onTextureLoaded.TryGetValue(index, out callback))
					callback(index);
			});
		}

		public void FreeTexture(Texture2D texture)
		{
			// Destroys the caller's texture, not any temporary held here.
			Object.Destroy(texture);
		}

		public void RegisterOnDataLoadedCallback(int index, OnImageDataLoadedCallback delegateFunction)
		{
			_onDataLoaded[index] = delegateFunction;
		}

		public void RegisterOnTextureLoadedCallback(int index, OnImageTextureLoadedCallback delegateFunction)
		{
			_onTextureLoaded[index] = delegateFunction;
		}

		public void Destroy(int index)
		{
			_onDataLoaded.Remove(index);
			_onTextureLoaded.Remove(index);
		}
	}
}
