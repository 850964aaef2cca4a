using UnityEngine;

namespace Evrerel.Sky.HiRes
{
	/// <summary>
	/// Loads one image file at a time into a new texture; the handler gets null when the file
	/// could not be read.
	/// </summary>
	public class ImageLoader
	{
		public delegate void OnLoadingFinished(Texture2D t);

		private static int instanceCounter = 0;

		private readonly IImageLoaderImpl _impl;
		private readonly int _index;
		private OnLoadingFinished _handler;
		private Texture2D _texture;

		public ImageLoader()
		{
			_index = instanceCounter++;
			_impl = new FileImageLoaderImpl();
			_impl.RegisterOnDataLoadedCallback(_index, OnImageDataLoaded);
			_impl.RegisterOnTextureLoadedCallback(_index, OnImageTextureLoaded);
		}

		public void Load(string path, OnLoadingFinished handler)
		{
			_handler = handler;
			_impl.LoadImageData(_index, path);
		}

		public void Destroy()
		{
			_impl.Destroy(_index);
		}

		public void FreeTextureMemory(Texture2D texture)
		{
			_impl.FreeTexture(texture);
		}

		private void OnImageDataLoaded(int loaderIndex, int width, int height, int format)
		{
			// No size: nothing was read.
			if (width == 0)
			{
				Finish(null);
				return;
			}
			_texture = new Texture2D(width, height, (TextureFormat)format, false);
			_impl.LoadTexture(loaderIndex, _texture);
		}

		private void OnImageTextureLoaded(int loaderIndex)
		{
			var texture = _texture;
			_texture = null;
			Finish(texture);
		}

		private void Finish(Texture2D texture)
		{
			var handler = _handler;
			_handler = null;
			handler(texture);
		}
	}
}
