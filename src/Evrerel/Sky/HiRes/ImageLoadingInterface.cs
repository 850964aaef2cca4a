/*
 * Declares per-index callbacks and a loader interface for image data and textures.
 */
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
    public delegate void OnImageDataLoadedCallback(int loaderIndex, int width, int height, int format);
    public delegate void OnImageTextureLoadedCallback(int loaderIndex);

    /// <summary>
    /// The index given to each load call is the same index passed back to that index's registered
    /// callbacks and to Destroy.
    /// </summary>
    interface IImageLoaderImpl
    {
        void LoadImageData(int index, string textureName);
        void LoadTexture(int index, Texture2D texture);
        void FreeTexture(Texture2D texture);

        void RegisterOnDataLoadedCallback(int index, OnImageDataLoadedCallback delegateFunction);
        void RegisterOnTextureLoadedCallback(int index, OnImageTextureLoadedCallback delegateFunction);

        void Destroy(int index);
    }
}
