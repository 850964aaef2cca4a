/*
 * Android bridge for ImageLoader. Each instance creates a persistent GameObject named with its
 * loader index and carrying an HDSurfaceLoaderDispatcher. It fetches the Java plugin singleton
 * through its static instance method and forwards load, texture and destroy requests to it by
 * index.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Platform.Android
{
	public class ImageLoaderImpl : IImageLoaderImpl {
		
		
		private AndroidJavaObject HDSurfaceLoaderPlugin;
		public GameObject go;
		//updating for multi-loaders to differ between them
		String gameObjectName = "HDLoaderGameObject";
		
		public ImageLoaderImpl(int loaderIndex)
		{
			
			if (go == null){
				go = new GameObject();
				// Index 2 gives "HDLoaderGameObject2", so every loader's dispatcher has its own
				// name for the plugin to address.
				gameObjectName = gameObjectName+loaderIndex;
				go.name = gameObjectName;
			
				go.AddComponent<HDSurfaceLoaderDispatcher>();
				// DontDestroyOnLoad keeps the receiver alive across scene loads, so messages sent
				// to its name still find it.
				UnityEngine.Object.DontDestroyOnLoad(go);
			}
			
			using (AndroidJavaClass HDSurfaceLoaderPluginClass = new AndroidJavaClass("com.renranix.solarwalk.HDSurfaceLoader"))
			{
				HDSurfaceLoaderPlugin = HDSurfaceLoaderPluginClass.CallStatic<AndroidJavaObject>("instance");
			}
			
			HDSurfaceLoaderPlugin.Call("CreateImageLoader", loaderIndex);
		}
		
		public bool FreeTexture(int textureID)
		{
			HDSurfaceLoaderPlugin.Call("FreeImageTexture");
			return true;
		}
		public static bool FreeTextureMemory(int textureID)
		{
			return true;
		}
		public void Destroy(int index)
		{
			HDSurfaceLoaderPlugin.Call("Destroy", index);
		}
		public bool LoadImageData(int index, string textureName)
		{
			HDSurfaceLoaderPlugin.Call("LoadImageData", index, textureName);
			return true;
		}
		public bool LoadTexture(int index, int textureID)
		{
			HDSurfaceLoaderPlugin.Call("LoadImageTexture", index, textureID);
			return true;
		}
		public void RegisterOnDataLoadedCallback(int index, System.Runtime.InteropServices.GCHandle handle,  string delegateFunction)
		{
			//Attach Data Load Listener
			HDSurfaceLoaderPlugin.Call("SetDataLoadedCallback", gameObjectName, delegateFunction);
		}
		public void RegisterOnTextureLoadedCallback(int index, System.Runtime.InteropServices.GCHandle handle,  string delegateFunction)
		{
		}
	}
}
