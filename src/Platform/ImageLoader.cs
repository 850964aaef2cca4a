/*
 * Loads images in two stages. Load requests the image data, and the native side reports its size
 * and format through OnImageDataLoadedStatic, which finds the instance by index. That instance
 * builds an empty Texture2D and passes its native ID on to be filled, and the finished texture
 * goes to the caller's handler. A static dictionary maps indexes to instances, and a static
 * counter tracks live textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Platform.Android;

namespace Platform
{
    public class ImageLoader
    {
        public delegate void OnLoadingFinished(Texture2D t);

        private IImageLoaderImpl _impl;

        private OnLoadingFinished _currentHandler;
        private string _currentLoadName;
        private Texture2D _texture;

        private static int texCounter = 0;
        private static int instanceCounter = 0;
        private int selfIndex = -1;
        private static Dictionary <int, ImageLoader> _instancesDict;
        private GCHandle pinned;
        public ImageLoader()
        {
            CreateInstance();
            selfIndex = instanceCounter;
            // A Normal GCHandle holds this instance, and the handle is passed on with the callback
            // registration.
            pinned = GCHandle.Alloc(this, GCHandleType.Normal);
            _impl = new ImageLoaderImpl (selfIndex);
            _impl.RegisterOnDataLoadedCallback(selfIndex, pinned, "ReadTextureDataCallback");
            // instanceCounter only grows, so every index is unique, Add never meets a duplicate
            // key, and indexes are not reused after Destroy.
            _instancesDict.Add(instanceCounter, this);
            instanceCounter++;
        }

        public static void CreateInstance()
        {
            if (_instancesDict == null)
            {
                _instancesDict = new Dictionary <int, ImageLoader>();
            }
        }

        public void Destroy()
        {
            _impl.Destroy(selfIndex);
            // After removal, a later callback with this index throws KeyNotFoundException at the
            // dictionary lookup.
            _instancesDict.Remove(selfIndex);
        }

        public static void PrintTextureCounter() {
            Debug.Log("Print texture counter: " + texCounter);
        }

        public bool Load(string name, OnLoadingFinished handler)
        {
            // Each loader handles one load at a time. A second Load before completion only logs,
            // then replaces the pending name and handler.
            if (_currentLoadName != null)
            {
                Debug.Log("Image loader error");
            }

            _currentLoadName = name;
            _currentHandler = handler;
            _impl.LoadImageData(selfIndex, _currentLoadName);

            return true;
        }

        public static bool FreeTextureMemory(int textureID)
        {
            ImageLoaderImpl.FreeTextureMemory(textureID);
            return false;    
        }

        public static void DeleteTexture(Texture2D tex)
        {
            FreeTextureMemory(tex.GetNativeTextureID());
            GameObject.DestroyImmediate(tex);
            texCounter--;
        }


        //Static Version for Callbacks, relies on instromuation to condition a Dictionary of data handlers
        public static void OnImageDataLoadedStatic(int index, int width, int height, int grayscale)
        {
            _instancesDict [index].OnImageDataLoadedPrivate (width, height, grayscale);
        }

        public static void OnImageTextureLoadedStatic(int index)
        {
            _instancesDict [index].OnImageTextureLoadedPrivate ();
        }

        private void OnImageTextureLoadedPrivate()
        {
            var handler = _currentHandler;

            // State is cleared before the handler runs, so the handler can start another Load
            // without hitting the busy check.
            _currentLoadName = null;
            _currentHandler = null;

            handler(_texture);
        }

        private void OnImageDataLoadedPrivate(int width, int height, int grayscale)
        {
            var tType = TextureFormat.RGB24;
            // A grayscale value of 1 selects single-channel Alpha8, and any other value gives
            // RGB24, both without mipmaps.
            if (grayscale == 1)
            {
                tType = TextureFormat.Alpha8;
            }

            _texture = new Texture2D(width, height, tType, false);
            texCounter++;
            _impl.LoadTexture(selfIndex, _texture.GetNativeTextureID());
            // On Android and iOS the fill counts as finished once LoadTexture returns, so the
            // handler runs here. On other platforms completion comes through
            // OnImageTextureLoadedStatic.
            if ((Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.IPhonePlayer)) 
            {
                OnImageTextureLoadedPrivate();
            }
        }
    }
}
