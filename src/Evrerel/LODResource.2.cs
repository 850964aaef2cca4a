/*
 * Wraps loaded textures, game objects and materials so that releasing them runs cleanup in layers:
 * each override checks its own isDisposed flag, does its own work, then calls base.Dispose.
 * Texture reference release and material destruction are queued through Dispatcher.Add rather than
 * run inline, and complex resources dispose their children only when disposing is true.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel {
	public class LODTexture : LODSimpleResource<Texture>
	{
		private bool isDisposed;
		private string nameForTextureManager;
		private int desiredSize;

		public LODTexture(Texture texture, int? lod, LODResourceSourceTypes sourceTypeArg, AssetBundle assetBundleArg = null)
			:base(texture, lod, sourceTypeArg, assetBundleArg)
		{
		}

		public LODTexture(Texture texture, int? lod, LODResourceSourceTypes sourceTypeArg, string nameForTextureManagerArg, int desiredSizeArg)
			:base(texture, lod, sourceTypeArg, null)
		{
			nameForTextureManager = nameForTextureManagerArg;
			desiredSize = desiredSizeArg;
		}

		protected override void Dispose(bool disposing)
		{
			if(isDisposed) return;

			// Only the constructor taking a manager name sets this field, so textures built with
			// the other constructor queue no RemoveRef.
			if(nameForTextureManager != null) {
				Dispatcher.Add(() => {
					TextureManager.Instance.RemoveRef(nameForTextureManager, desiredSize);
				});
			}

			base.Dispose(disposing);

			isDisposed = true;
		}
	}

	public class LODGameObject : LODSimpleResource<GameObject> {
		public LODGameObject(GameObject go, LODResourceSourceTypes sourceTypeArg, AssetBundle assetBundleArg = null)
			:base(go, null, sourceTypeArg, assetBundleArg) {
		}
	}

	public class LODComplexResource<T> : LODResource<T> where T : class
	{
		private bool isDisposed;
		IEnumerable<IDisposable> children;
		public LODComplexResource(T asset, int? lod, IEnumerable<IDisposable> childrenArg)
			:base(asset, lod)
		{
			children = childrenArg;
		}

		protected override void Dispose(bool disposing)
		{
			if(isDisposed) return;

			// When disposing is false the children are left alone; a null childrenArg simply skips
			// the loop.
			if (disposing) {
				if(children != null) {
					foreach(IDisposable disposable in children) {
						disposable.Dispose();
					}
				}
			}

			base.Dispose(disposing);

			isDisposed = true;
		}
	}
	
	public class LODMaterial : LODComplexResource<Material> {
		/// <summary>
		/// Kept apart from the base class flag, so a second Dispose returns here before queueing
		/// another Destroy.
		/// </summary>
		private bool isDisposed;
		public LODMaterial(Material material, int? lod, IEnumerable<IDisposable> childrenArg)
			:base(material, lod, childrenArg)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if(isDisposed) return;

			// Captured in a local so the queued Destroy does not read Asset later, after
			// base.Dispose has run.
			var material = Asset;

			Dispatcher.Add(() => {
				UnityEngine.Object.Destroy(material);
			});

			base.Dispose(disposing);

			isDisposed = true;
		}
	}

}
