/*
 * Internal contract for a platform image loader that loads data and textures into indexed slots,
 * frees textures by ID, and registers completion callbacks through a GCHandle and a function name.
 */
using System.Runtime.InteropServices;

namespace Platform
{
    internal interface IImageLoaderImpl
    {
        bool LoadImageData(int index, string textureName);
        bool LoadTexture(int index, int textureID);
        bool FreeTexture(int textureID);

        void RegisterOnDataLoadedCallback(int index, GCHandle handle, string delegateFunction);
        void RegisterOnTextureLoadedCallback(int index, GCHandle handle, string delegateFunction);

        void Destroy(int index);
    }
}
