using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Evrerel;
using Evrerel.Network;

namespace Evrerel
{
	/// <summary>
	/// Enhanced version of a ResourceLoader. Fully backwards compatible. You can use either this or the ResourceLoader for all your needs.
	/// 
	/// New features include:
	/// * Various levels of detail for meshes and textures (including materials).
	/// 
	/// </summary>
	public class LODResourceLoader
	{
		private readonly BackgroundWorkQueue loadQueue = new BackgroundWorkQueue();

		public LODResourceLoader()
		{
			Helper = new LODResourceLoaderHelper();
		}

		private static LODResourceLoader mainLoader = new LODResourceLoader();

		public static LODResourceLoader MainLoader
		{
			get
			{
				return mainLoader;
			}
		}

		public LODResourceLoaderHelper Helper { get; set; }

		/// <summary>
		/// Get a mesh by name. Lod is optional. If lod is null then it is the responsibility of the ResourceFilenameHelper
		/// to add a LOD. The semantics of a null LOD are up to you.
		/// 
		/// The client MUST Call Dispose() on the resource to free up resource. (The mesh class will destroy the asset when its done so it wont leak).
		/// </summary>
		public void LoadMeshAsync(string name, int? lod, Action<LODMesh> callback, LODResourceSourceTypes? sourceType = null,
								  LODResourceLoadParams otherParams = null)
		{
			// With no lookup list, or with no LOD given, exactly one lookup runs and no fallback
			// happens.
			if (!Helper.ResourceLODLookupEnabled || lod == null)
			{
				LoadMeshAsyncSourceLookup(name, lod, callback, sourceType, otherParams);
			}
			else
			{
				// get the lod index
				int lodIndex = 0;
				int[] lods = Helper.ResourceLookupSortedLODList;
				for (lodIndex = 0; lodIndex < lods.Length; lodIndex++)
				{
					if (lod.Value <= lods[lodIndex])
					{
						break;
					}
				}
				// The loop stops at the first list entry that is at least the requested LOD, so
				// stepping back one gives the largest entry below it. With a sorted list of 64,
				// 128 and 256 and a request of 200, the loop stops at index 2 and this leaves 1. A
				// request above every entry leaves the last index.
				lodIndex--;

				// follow the lod fall-back from lod down until we find
				// one that works.

				Action<LODMesh> step = null;
				// Each failed attempt first loads at the current LOD, then moves the LOD down for
				// the next attempt. With 64, 128, 256 and a request of 200, the order tried is
				// 200, 128, 64. After that the LOD becomes null, and the next null result ends the
				// chain.
				step = delegate(LODMesh resource)
				{
					// The chain starts with step(null), so a null resource here means either
					// "first attempt" or "previous attempt failed". A null LOD marks that the list
					// is used up, and the null is then passed on to the caller.
					if (resource == null && lod != null)
					{
						// This reads lod before the assignment below, so each load uses the value
						// set on the previous step. Swapping the two statements would skip the
						// requested LOD entirely.
						LoadMeshAsyncSourceLookup(name, lod, step, sourceType, otherParams);
						if (lodIndex >= 0)
						{
							lod = lods[lodIndex--];
						}
						else
						{
							lod = null;
						}
					}
					else
					{
						if (callback != null)
						{
							callback(resource);
						}
					}
				};
				step(null);
			}
		}

		/// <summary>
		/// Get a texture by name. As previous but the lod, this time, tells us the target size. Pay particular attention
		/// on how the format and lod are combined to compose the resource name. I've used . seperators to make it
		/// backwards compatible with existing resource names. It may be better to add another sub-directory for each LOD
		/// as using so many .s won't work at build time (the build script fails to deploy the resource).
		/// 
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// </summary>
		public void LoadTextureAsync(string name, int? lod, Action<LODTexture> callback, LODResourceSourceTypes? sourceType = null, string textureFormat = null,
									 LODResourceLoadParams otherParams = null)
		{
			if (!Helper.ResourceLODLookupEnabled || lod == null) 
			{
				LoadTextureAsyncSourceLookup(name, lod, callback, sourceType, textureFormat, otherParams);
			}
			else
			{
				// get the lod index
				int lodIndex = 0;
				int[] lods = Helper.ResourceLookupSortedLODList;
				for (lodIndex = 0; lodIndex < lods.Length; ++lodIndex)
				{
					if (lod.Value <= lods[lodIndex])
					{
						break;
					}
				}
				// This uses the same index rule as the mesh path: the largest listed LOD below the
				// requested one, or the last entry if the request is above them all.
				lodIndex--;

				// follow the lod fall-back from lod down until we find
				// one that works.

				Action<LODTexture> step = null;
				// This follows the same fallback chain as the mesh path: the requested LOD first,
				// then each lower listed LOD, then the caller gets null.
				step = delegate(LODTexture resource)
				{
					if (resource == null && lod != null)
					{
						// The load must be issued before lod is reassigned, because the delegate
						// reads lod when it runs.
						LoadTextureAsyncSourceLookup(name, lod, step, sourceType, textureFormat, otherParams);
						if (lodIndex >= 0)
						{
							lod = lods[lodIndex--];
						}
						else
						{
							lod = null;
						}
					}
					else
					{
						if (callback != null)
						{
							callback(resource);
						}
					}
				};

				step(null);
			}
		}

		/// <summary>
		/// Get a material. Lod, again is optional, allw the rest is the same. The mesh needs to be created by the game,
		/// but it is nothing more than basic data type that holds a mesh, and holds reference count for any textures it
		/// handles. You should still call Dispose() when done (which derefs any heald textures. 
		/// 
		/// To allow custom managers, it's upto the client to re-tie up the new supporting textures that now come with the
		/// mesh.
		/// 
		/// The client MUST Call Dispose() on the resource to free up resource. (The material class contains a mesh and some textures, they will all be destroyed when its done so it wont leak).
		/// </summary>
		public void LoadMaterialAsync(string shaderName, string name, int? lod, Action<LODMaterial> callback, LODResourceSourceTypes? sourceType = null,
									  string textureFormat = null, Dictionary<string, LODMaterialTextureLoadParams> materialTextureNameToParams = null)
		{
			// As this function spans multi frames the rest of this function must
			// be run on the main thread. Otherwise the callbacks may be done off the
			// main thread.
			Dispatcher.Add(delegate ()
			{
				// The shader lookup and Material creation are Unity API calls, so they stay inside
				// the main-thread dispatch.
				Shader shader = Shader.Find(shaderName);
				if (shader == null)
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				Material material = new Material(shader);

				// These counters are shared by every texture callback below. The material is
				// handed to the caller only when the number of finished callbacks equals the
				// number of texture slots the shader has.
				int requiredTexturesCount = 0;
				int callbackCount = 0;

				List<IDisposable> childResources = new List<IDisposable>();

				foreach (string textureKey in Helper.MaterialTextureNames)
				{
					string shaderTexName = Helper.GetShaderTextureName(textureKey);

					// only bother with it if it actually has the randomly named shader like _MainTex etc.
					if (!material.HasProperty(shaderTexName))
					{
						continue;
					}
					// This count only includes slots the shader really exposes. Its final value is
					// fixed before any callback can compare against it, because the callbacks come
					// back through later dispatches.
					requiredTexturesCount++;

					string textureName = null;
					// When name is null, textureName stays null and the texture request runs with
					// a null name. The per-slot parameters must then say where the texture comes
					// from.
					if (name != null)
					{
						// if name is null then we don't want to get the textures, because we're just using what's provided by the manager.
						textureName = Helper.CombineMaterialTextureName(name, textureKey, typeof(Texture));
					}

					LODMaterialTextureLoadParams otherParams = null;
					if (materialTextureNameToParams != null)
					{
						materialTextureNameToParams.TryGetValue(textureKey, out otherParams);
					}
					// This delegate closes over this iteration's shaderTexName and otherParams,
					// which are declared inside the loop, so each slot keeps its own values.
					Action<LODTexture> setMaterialTexture =
						delegate(LODTexture resource)
						{
							if (resource != null)
							{
								childResources.Add(resource);
								material.SetTexture(shaderTexName, resource.Asset);

								// The per-slot offset and scale win over the helper defaults, but
								// only the values that are set. A null offset and a null scale
								// leave the material's own values untouched.
								Vector2? offset = Helper.DefaultMaterialTextureOffset;
								Vector2? scale = Helper.DefaultMaterialTextureScale;
								if (otherParams != null)
								{
									if (otherParams.TextureOffset != null)
									{
										offset = otherParams.TextureOffset;
									}
									if (otherParams.TextureScale != null)
									{
										scale = otherParams.TextureScale;
									}
								}

								if (offset != null)
								{
									material.SetTextureOffset(shaderTexName, offset.Value);
								}
								if (scale != null)
								{
									material.SetTextureScale(shaderTexName, scale.Value);
								}
							}

							// even if it failed (e.g. missing texture) just carry on as null textures are fine.
							callbackCount++;
							if (callbackCount == requiredTexturesCount && callback != null)
							{
								// The material takes the list of loaded textures, so disposing it
								// releases them. Only textures that loaded are in the list.
								callback(new LODMaterial(material, lod, childResources));
							}
						};
					// A per-slot LOD overrides the material LOD for that texture only.
					int? texLod = lod;
					if (otherParams != null) { if (otherParams.LOD != null) { texLod = otherParams.LOD; } }
					// The slot parameters are passed on as general load parameters, so they can
					// also carry a path or URI for that texture.
					LoadTextureAsync(textureName, texLod, setMaterialTexture, sourceType, textureFormat, otherParams);
				}
				if (requiredTexturesCount == 0 && callback != null)
				{
					callback(new LODMaterial(material, lod, childResources));
				}
				return;
			});
		}

		/// <summary>
		/// A shortcut that appears to the client as a single call. Loads both mesh and texture at the same time @ the same lod.
		/// 
		/// The client MUST Call Dispose() on the resources to free up resource. (The mesh and material class will destroy the asset when its done so it wont leak).
		/// </summary>
		public void LoadMeshAndMaterialAsync(string shaderName, string name, string optionalMeshName, int? lod, Action<LODMesh, LODMaterial> callback,
											 LODResourceSourceTypes? meshSourceType = null, LODResourceSourceTypes? materialTextureSourceType = null,
											 string textureFormat = null, LODResourceLoadParams meshParams = null,
											 Dictionary<string, LODMaterialTextureLoadParams> materialTextureNameToParams = null)
		{
			LODMesh meshResource = null;
			LODMaterial materialResource = null;

			bool meshIsDone = false;
			bool materialIsDone = false;

			// This runs once, from whichever of the two loads finishes second. The caller gets
			// either both resources or neither of them.
			Action finalCallback =
			delegate()
				{
					bool success = true;
					if (meshResource == null)
					{
						success = false;
					}
					if (materialResource == null)
					{
						success = false;
					}
					if (success)
					{
						callback(meshResource, materialResource);
					}
					else
					{
						// on failure we must free anything that did load (if any).
						if (meshResource != null)
						{
							meshResource.Dispose();
						}
						if (materialResource != null)
						{
							materialResource.Dispose();
						}
						callback(null, null);
					}
				};

			// Each setter marks its own half as done and fires the final step only if the other
			// half is already done. A mesh that is null counts as done, too.
			Action<LODMesh> setMeshResourcesMethod =
				delegate(LODMesh meshRes)
				{
					meshIsDone = true;
					meshResource = meshRes;
					if (materialIsDone)
					{
						finalCallback();
					}
				};

			Action<LODMaterial> setMaterialResourcsMethod =
				delegate(LODMaterial matRes)
				{
					materialIsDone = true;
					materialResource = matRes;
					if (meshIsDone)
					{
						finalCallback();
					}
				};

			// The mesh may use a different name than the material's textures, but both use the
			// same LOD.
			string finalMeshName = optionalMeshName != null ? optionalMeshName : name;

			LoadMeshAsync(finalMeshName, lod, setMeshResourcesMethod, meshSourceType, meshParams);
			LoadMaterialAsync(shaderName, name, lod, setMaterialResourcsMethod, materialTextureSourceType,
							  textureFormat, materialTextureNameToParams);
		}

		/// <summary>
		/// Load a gameObject. These are done in one big chunk (mesh materials etc.) rather than the silly way in the obsolete version.
		/// 
		/// It's up to the client to destroy the gameobject.
		/// The client MUST Call Dispose() on the resource to free up resource.
		/// 
		/// </summary>
		public void LoadGameObjectAsync(string name, Action<LODGameObject> callback, LODResourceSourceTypes? sourceType = null,
			LODResourceLoadParams otherParams = null)
		{
			if (sourceType == null)
			{
				if (callback != null)
				{
					Dispatcher.Add(delegate()
					{
						callback(null);
					});
				}
				return;
			}
			LoadGameObjectAsyncSwitch(name, callback, (LODResourceSourceTypes)sourceType, otherParams);
		}

		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadMeshAsync(string name, int? lod, Action<LODMesh> callback, LODResourceSourceTypes? sourceType = null,
												   LODResourceLoadParams otherParams = null)
		{
			// The worker thread blocks until the main-thread callback signals, so the queue
			// throttles how many loads are in flight at once.
			BackgroundWork returnWork = loadQueue.EnqueueWork(delegate()
			{
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				Action<LODMesh> loadCallback = delegate(LODMesh resource)
				{
					// The caller's callback runs before the signal, so the worker stays blocked
					// until the caller has finished with the result.
					callback(resource);
					// after this we may be done the resource etc. so it's IMPORTANT to
					// NOT touch the resource at this point!!
					waitEvent.Set();
				};

				// dispatch the load request then wait for a signal before continuing.
				// This signal is the load callback. As it's done on the mainthread it can
				// be the part that frees up this thread again.
				LoadMeshAsync(name, lod, loadCallback, sourceType, otherParams);
				// If the load never calls back, this worker waits for ever. Every load path above
				// must therefore end in exactly one callback, even on failure.
				waitEvent.WaitOne();
				waitEvent.Close();

			});

			return returnWork;
		}

		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadMeshAsyncWithParams(LODResourceSourceTypes? sourceType, LODResourceLoadParams otherParams, Action<LODMesh> callback)
		{
			// Name and LOD are null here, so the locations must come from the load parameters. A
			// null LOD also skips the LOD fallback.
			return EnqueueLoadMeshAsync(null, null, callback, sourceType, otherParams);
		}


		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadTextureAsync(string name, int? lod, Action<LODTexture> callback, LODResourceSourceTypes? sourceType = null, string textureFormat = null,
													  LODResourceLoadParams otherParams = null)
		{
			BackgroundWork returnWork = loadQueue.EnqueueWork(delegate()
			{
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				Action<LODTexture> loadCallback = delegate(LODTexture resource)
				{
					callback(resource);
					// after this we may be done the resource etc.
					waitEvent.Set();
				};

				// dispatch the load request then wait for a signal before continuing.
				// This signal is the load callback. As it's done on the mainthread it can
				// be the part that frees up this thread again.
				LoadTextureAsync(name, lod, loadCallback, sourceType, textureFormat, otherParams);
				waitEvent.WaitOne();
				waitEvent.Close();
			});

			return returnWork;
		}


		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		///
		/// Note, if you're loading as a file then the name should NOT be null. It can be null if you're using an asset bundle.
		/// </summary>
		public BackgroundWork EnqueueLoadTextureAsyncWithParams(LODResourceSourceTypes? sourceType, LODResourceLoadParams otherParams, Action<LODTexture> callback)
		{
			// Name, LOD and format are null here, so the load parameters must carry the texture's
			// location. The file-based texture sources return null when the LOD is null.
			return EnqueueLoadTextureAsync(null, null, callback, sourceType, null, otherParams);
		}

		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The material class contains a mesh and some textures, they will all be destroyed when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadMaterialAsync(string shaderName, string name, int? lod, Action<LODMaterial> callback, LODResourceSourceTypes? sourceType = null, string textureFormat = null,
													   Dictionary<string, LODMaterialTextureLoadParams> materialTextureNameToParams = null)
		{
			BackgroundWork returnWork = loadQueue.EnqueueWork(delegate()
			{
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				Action<LODMaterial> loadCallback = delegate(LODMaterial resource)
				{
					callback(resource);
					// after this we may be done the resource etc.
					waitEvent.Set();
				};

				// dispatch the load request then wait for a signal before continuing.
				// This signal is the load callback. As it's done on the mainthread it can
				// be the part that frees up this thread again.
				LoadMaterialAsync(shaderName, name, lod, loadCallback, sourceType, textureFormat, materialTextureNameToParams);
				waitEvent.WaitOne();
				waitEvent.Close();
			});

			return returnWork;
		}



		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resources to free up resource. (The texture material and mesh will be destroyed when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadMeshAndMaterialAsync(string shaderName, string name, string optionalMeshName, int? lod, Action<LODMesh, LODMaterial> callback,
															  LODResourceSourceTypes? meshSourceType = null, LODResourceSourceTypes? materialTextureSourceType = null,
															  string textureFormat = null, LODResourceLoadParams meshParams = null,
															  Dictionary<string, LODMaterialTextureLoadParams> materialTextureNameToParams = null)
		{
			BackgroundWork returnWork = loadQueue.EnqueueWork(delegate()
			{
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				Action<LODMesh, LODMaterial> loadCallback = delegate(LODMesh meshResource, LODMaterial materialResource)
				{
					callback(meshResource, materialResource);
					// after this we may be done the resources etc.
					waitEvent.Set();
				};

				// dispatch the load request then wait for a signal before continuing.
				// This signal is the load callback. As it's done on the mainthread it can
				// be the part that frees up this thread again.
				LoadMeshAndMaterialAsync(shaderName, name, optionalMeshName, lod, loadCallback, meshSourceType, materialTextureSourceType, textureFormat, meshParams, materialTextureNameToParams);
				waitEvent.WaitOne();
				waitEvent.Close();
			});

			return returnWork;
		}

		/// <summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		///
		/// Note, if you're loading as a file then the name should NOT be null. It can be null if you're using an asset bundle.
		/// </summary>
		public BackgroundWork EnqueueLoadMeshAndMaterialAsyncWithParams(string shaderName, LODResourceSourceTypes? sourceType, LODResourceLoadParams meshParams, Dictionary<string, LODMaterialTextureLoadParams> texParams,
			Action<LODMesh, LODMaterial> callback)
		{
			// The same source type is used for the mesh and for the material textures, and the LOD
			// is null, so no fallback is tried.
			return EnqueueLoadMeshAndMaterialAsync(shaderName, null, null, null, callback, sourceType, sourceType, null, meshParams, texParams);
		}




		///<summary>
		/// Enqueue a work item to load this asset in the background thread pool. This avoids the issue
		/// of loading a large number of assets at once causing a huge spike.
		/// This method is purely for concurrency and doesn't interact with the main thread.
		/// The client MUST Call Dispose() on the resource to free up resource. (The texture class will destroy the asset when its done so it wont leak).
		/// 
		/// Note: you ARE responsible for calling CompleteWork() on the returned background work otherwise you may leak resources.
		/// </summary>
		public BackgroundWork EnqueueLoadGameObjectAsync(string name, Action<LODGameObject> callback, LODResourceSourceTypes? sourceType = null,
			LODResourceLoadParams otherParams = null)
		{
			BackgroundWork returnWork = loadQueue.EnqueueWork(delegate()
			{
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				Action<LODGameObject> loadCallback = delegate(LODGameObject resource)
				{
					callback(resource);
					// after this we may be done the resource etc.
					waitEvent.Set();
				};

				// dispatch the load request then wait for a signal before continuing.
				// This signal is the load callback. As it's done on the mainthread it can
				// be the part that frees up this thread again.
				LoadGameObjectAsync(name, loadCallback, sourceType, otherParams);
				waitEvent.WaitOne();
				waitEvent.Close();
			});

			return returnWork;
		}

		/// <summary>
		/// Cancels the asset assets that are enqueued for loading. Use it for example when one player logs out
		/// and logs in to another account in the same time.
		/// WARNING: This method cancels ALL jobs! Use it with proper care.
		/// </summary>
		public void ClearLoadQueue()
		{
			// This also drops queued loads that have not started. Work already blocked inside a
			// load still waits for its callback.
			loadQueue.Clear();
		}

		/// <summary>
		/// Makes a resource c# wrapper.
		/// </summary>
		private LODSimpleResource<T> CreateSimpleResourceInternal<T>(T asset, int? lod, LODResourceSourceTypes sourceType, AssetBundle assetBundle = null) where T : UnityEngine.Object
		{
			if (asset is Mesh)
			{
				return (new LODMesh(asset as Mesh, lod, sourceType, assetBundle)) as LODSimpleResource<T>;
			}
			if (asset is Texture)
			{
				return (new LODTexture(asset as Texture, lod, sourceType, assetBundle)) as LODSimpleResource<T>;
			}
			if (asset is GameObject)
			{
				// Game objects keep no LOD in their wrapper.
				return (new LODGameObject(asset as GameObject, sourceType, assetBundle)) as LODSimpleResource<T>;
			}
			return null;
		}

		/// <summary>
		/// File-based textures also carry the texture-manager key and the size they were requested
		/// at, so disposing them can release the shared entry.
		/// </summary>
		private LODTexture CreateTextureResourceInternal(Texture texture, int lod,
			 LODResourceSourceTypes sourceType, string nameForTextureManager, int desiredSize)
		{
			 return new LODTexture(texture, lod, sourceType, nameForTextureManager, desiredSize);
		}

		//
		// THE SWITCH
		//

		/// <summary>
		/// Loads a generic assets as a UnityResource.
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadAssetAsUnityResourceAsync<T>(string name, int? lod, Action<LODSimpleResource<T>> callback, LODResourceLoadParams otherParams = null) where T : UnityEngine.Object
		{
			Dispatcher.Add(delegate()
			{
				// A path given in the parameters is used as it is, and no LOD suffix is added to
				// it.
				string resourcePath = otherParams == null ? null : otherParams.UnityResourcePath;
				if (resourcePath == null)
				{
					name = Helper.CombineNameWithLOD(name, lod, typeof(T));
					resourcePath = Helper.GetUnityResourcePath(name, typeof(T));
				}

				// We do this async as other load methods do all sorts of async stuff. Also free up the thread while we're doing it.
				UnityResourcesLoader.LoadAsync(resourcePath,
					unityObject =>
				{
					T resource = unityObject as T;
					// An object of the wrong type is unloaded at once, because no wrapper will
					// ever own it, and the caller gets null.
					if (resource == null && unityObject != null)
					{
						UnityResourcesLoader.Unload(unityObject);
					}
					if (callback != null)
					{
						if (resource != null)
						{
							callback(CreateSimpleResourceInternal(resource, lod, LODResourceSourceTypes.UnityResource));
						}
						else
						{
							callback(null);
						}
					}

				}
				);
			});
		}

		/// <summary>
		/// Loads a generic assets as an asset bundle located in StreamingAssets (same content as UnityResource after all, just still in the build).
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadAssetAsStreamingAssetsAssetBundleAsync<T>(string name, int? lod, Action<LODSimpleResource<T>> callback, LODResourceLoadParams otherParams = null) where T : UnityEngine.Object
		{
			Dispatcher.Add(delegate()
			{
				string path = otherParams == null ? null : otherParams.StreamingAssetsAssetBundlePath;
				if (path == null)
				{
					name = Helper.CombineNameWithLOD(name, lod, typeof(T));
					path = Helper.GetAssetBundleStreamingAssetsPath(name, typeof(T));
				}

				// The asset inside the bundle is looked up by the bundle's file name without its
				// extension.
				string shortName = System.IO.Path.GetFileNameWithoutExtension(path);

				AssetLoader.LoadAssetFromBundle(path, shortName,
					delegate(T asset, AssetBundle assetBundle)
					{
						if (callback != null)
						{
							if (asset != null)
							{
								callback(CreateSimpleResourceInternal(asset, lod, LODResourceSourceTypes.StreamingAssetsAssetBundle, assetBundle));
							}
							else
							{
								callback(null);
							}
						}
					});
			});
		}

		/// <summary>
		/// Loads a generic assets as an asset bundle located in a downloadable location.
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadAssetAsDownlodableAssetBundleAsync<T>(string name, int? lod, Action<LODSimpleResource<T>> callback, LODResourceLoadParams otherParams = null) where T : UnityEngine.Object
		{
			Dispatcher.Add(delegate()
			{
				// Here the LOD suffix is added to the name even when a URI or a path is given, but
				// it only matters for the derived values.
				name = Helper.CombineNameWithLOD(name, lod, typeof(T));

				string uri = otherParams == null ? null : otherParams.ServerAssetBundleUri;
				if (uri == null)
				{
					uri = Helper.GetAssetBundleServerUri(name, otherParams == null ? null : otherParams.ServerPrefix, typeof(T));
				}

				string path = otherParams == null ? null : otherParams.DownloadAssetBundlePath;
				if (path == null)
				{
					path = Helper.GetAssetBundleDownloadPath(name, typeof(T));
				}
				string shortName = System.IO.Path.GetFileNameWithoutExtension(path);

				Action loadLocal = delegate()
				{
					AssetLoader.LoadAssetFromBundle(path, shortName,
						delegate(T asset, AssetBundle assetBundle)
						{
							if (callback != null)
							{
								if (asset != null)
								{
									callback(CreateSimpleResourceInternal(asset, lod, LODResourceSourceTypes.DownloadableAssetBundle, assetBundle));
								}
								else
								{
									callback(null);
								}
							}
						});
				};

				// A bundle already on disk is loaded without any server check. Only a missing file
				// triggers a download.
				if (System.IO.File.Exists(path))
				{
					loadLocal();
				}
				else
				{
					DownloadFile.EnqueueLoadWithCheck(new System.Uri(uri), path, delegate(DownloadFile.DownloadStatus status)
					{
						// NotModified counts as success, because the local copy is then current.
						if (status == DownloadFile.DownloadStatus.Okay || status == DownloadFile.DownloadStatus.NotModified)
						{
							loadLocal();
						}
						else
						{
							if (callback != null)
							{
								callback(null);
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Loads a generic assets as an asset bundle located in a local location.
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadAssetAsLocalAssetBundleAsync<T>(string name, int? lod, Action<LODSimpleResource<T>> callback, LODResourceLoadParams otherParams = null) where T : UnityEngine.Object
		{
			Dispatcher.Add(delegate()
			{
				string path = otherParams == null ? null : otherParams.LocalAssetBundlePath;
				if (path == null)
				{
					name = Helper.CombineNameWithLOD(name, lod, typeof(T));
					path = Helper.GetAssetBundleLocalPath(name, typeof(T));
				}
				else
				{
					// A given path loses its extension, gets the LOD added, and then has .unity3d
					// restored below. This way the LOD goes before the extension.
					path = System.IO.Path.ChangeExtension(path, null);
					path = Helper.CombineNameWithLOD(path, lod, typeof(T));
				}

				// The short name is taken before .unity3d is appended, so it never includes that
				// extension.
				string shortName = System.IO.Path.GetFileNameWithoutExtension(path);
				// fix up for legacy method of naming extensions - legacy method doesnt specify .unity3d extension
				if (!path.EndsWith(".unity3d"))
				{
					path = path + ".unity3d";
				}

				// A missing file fails at once instead of being passed on to the bundle loader.
				if (!File.Exists(path))
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				AssetLoader.LoadAssetFromBundle(path, shortName,
					delegate(T asset, AssetBundle assetBundle)
					{
						if (callback != null)
						{
							if (asset != null)
							{
								callback(CreateSimpleResourceInternal(asset, lod, LODResourceSourceTypes.LocalAssetBundle, assetBundle));
							}
							else
							{
								callback(null);
							}
						}
					});
			});
		}

		/// <summary>
		/// Loads a texture as a raw file (synchronously) from the StreamingAssets folder.
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadTextureAsStreamingAssetsFileAsync(string name, int? lod, Action<LODTexture> callback, string format, LODResourceLoadParams otherParams = null)
		{
			Dispatcher.Add(delegate()
			{
				// Raw texture files need a LOD to work out the target size, so a null LOD fails
				// straight away and the fallback chain moves on.
				if (lod == null)
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				string path = otherParams == null ? null : otherParams.StreamingAsseetsFilePath;
				if (path != null)
				{
					path = System.IO.Path.Combine(Application.streamingAssetsPath, path);
				}
				else
				{
					path = Helper.GetFileStreamingAssetsPath(name, format, typeof(Texture));
				}

				if (!TextureManager.Instance.FileExists(path))
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				string extension = System.IO.Path.GetExtension(path);
				// The path without its extension is the key the texture manager uses for reference
				// counting, and it must match the key the wrapper later releases.
				string pathWithoutExt = path.Substring(0, path.Length - extension.Length);

				int desiredSize = Helper.LODToDesiredSize((int)lod);

				// This may run synchronously from the return value below, or later from the
				// manager's own callback. Either way the result is posted to the main thread.
				Action<Texture> translatedCallback = delegate(Texture texture)
				{
					if (callback != null)
					{
						if (texture != null)
						{
							// The reference is added on the main thread, right before the wrapper
							// that will release it is created.
							Dispatcher.Add(() =>
							{
								TextureManager.Instance.AddRef(pathWithoutExt, desiredSize);

								callback(CreateTextureResourceInternal(texture, (int)lod, LODResourceSourceTypes.StreamingAssetsFile, pathWithoutExt, desiredSize));
							});
						}
						else
						{
							Dispatcher.Add(() =>
							{
								callback(null);
							});
						}
					}
				};

				// GetTexture either returns a texture at once, or returns null and reports later
				// through the callback. The callback is invoked here only in the first case, so it
				// runs once.
				Texture resource = TextureManager.Instance.GetTexture(pathWithoutExt, desiredSize, translatedCallback);
				if (resource != null)
				{
					translatedCallback(resource);
				}
			});
		}

		/// <summary>
		/// Loads a texture as a raw file (synchronously) from the server (first downloads it and stores it locally).
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadTextureAsDownloadableFileAsync(string name, int? lod, Action<LODTexture> callback, string format, LODResourceLoadParams otherParams = null)
		{
			Dispatcher.Add(delegate()
			{
				if (lod == null)
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				string uri = otherParams == null ? null : otherParams.ServerFileUri;
				if (uri == null)
				{
					uri = Helper.GetFileServerUri(name, format, otherParams == null ? null : otherParams.ServerPrefix, typeof(Texture));
				}

				string path = otherParams == null ? null : otherParams.DownloadFilePath;
				if (path == null)
				{
					path = Helper.GetFileDownloadPath(name, format, typeof(Texture));
				}

				string extension = System.IO.Path.GetExtension(path);
				string pathWithoutExt = path.Substring(0, path.Length - extension.Length);
				// Local files are keyed with a file scheme, because the texture manager loads by
				// URI.
				pathWithoutExt = Utils.AddFileScheme(pathWithoutExt);

				int desiredSize = Helper.LODToDesiredSize((int)lod);

				Action loadLocal = delegate()
				{
					Action<Texture> translatedCallback = delegate(Texture texture)
					{
						if (callback != null)
						{
							if (texture != null)
							{
								Dispatcher.Add(() =>
								{
									TextureManager.Instance.AddRef(pathWithoutExt, desiredSize);

									callback(CreateTextureResourceInternal(texture, (int)lod, LODResourceSourceTypes.DownloadableFile, pathWithoutExt, desiredSize));
								});
							}
							else
							{
								Dispatcher.Add(() =>
								{
									callback(null);
								});
							}
						}
					};

					// As with the bundled files, a texture that is returned at once goes through
					// the callback here, and a pending one reports later.
					Texture resource = TextureManager.Instance.GetTexture(pathWithoutExt, desiredSize, translatedCallback);
					if (resource != null)
					{
						translatedCallback(resource);
					}
				};

				if (File.Exists(path))
				{
					loadLocal();
				}
				else
				{
					DownloadFile.EnqueueLoadWithCheck(new System.Uri(uri), path, delegate(DownloadFile.DownloadStatus status)
					{
						if (status == DownloadFile.DownloadStatus.Okay || status == DownloadFile.DownloadStatus.NotModified)
						{
							loadLocal();
						}
						else
						{
							if (callback != null)
							{
								callback(null);
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Loads a texture as a raw file (synchronously) from the local device (assumes it exists there)).
		/// 
		/// WARNING: This must be run on the main thread.
		/// </summary>
		private void LoadTextureAsLocalFileAsync(string name, int? lod, Action<LODTexture> callback, string format, LODResourceLoadParams otherParams = null)
		{
			Dispatcher.Add(delegate()
			{
				if (lod == null)
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}

				string path = otherParams == null ? null : otherParams.LocalFilePath;
				if (path == null)
				{
					path = Helper.GetFileLocalPath(name, format, typeof(Texture));
				}

				string extension = System.IO.Path.GetExtension(path);
				string pathWithoutExt = path.Substring(0, path.Length - extension.Length);
				pathWithoutExt = Utils.AddFileScheme(pathWithoutExt);

				int desiredSize = Helper.LODToDesiredSize((int)lod);

				// A missing local file fails at once, and nothing is downloaded.
				if (!File.Exists(path))
				{
					if (callback != null)
					{
						callback(null);
					}
					return;
				}
				else
				{
					Action<Texture> translatedCallback = delegate(Texture texture)
				   {
					   if (callback != null)
					   {
						   if (texture != null)
						   {
							   Dispatcher.Add(() =>
							   {
								   TextureManager.Instance.AddRef(pathWithoutExt, desiredSize);

								   callback(CreateTextureResourceInternal(texture, (int)lod, LODResourceSourceTypes.LocalFile, pathWithoutExt, desiredSize));
							   });
						   }
						   else
						   {
							   Dispatcher.Add(() =>
							   {
								   callback(null);
							   });
						   }
					   }
				   };

					Texture resource = TextureManager.Instance.GetTexture(pathWithoutExt, desiredSize, translatedCallback);
					if (resource != null)
					{
						translatedCallback(resource);
					}
				}
			});
		}


		/// <summary>
		/// Fires off a load asset, the appropriate method to load the asset.
		/// 
		/// Warning: In many cases (if not all) this must be run on the main thread!
		/// </summary>
		private void LoadMeshAsyncSwitch(string name, int? lod, Action<LODMesh> callback, LODResourceSourceTypes sourceType, LODResourceLoadParams otherParams = null)
		{
			Action<LODSimpleResource<UnityEngine.Mesh>> translatedCallback =
				delegate(LODSimpleResource<UnityEngine.Mesh> resource)
				{
					// The 'as' cast gives null for any wrapper that is not a mesh, and the caller
					// treats that as a failed load.
					callback(resource as LODMesh);
				};

			switch (sourceType)
			{
				case LODResourceSourceTypes.UnityResource:
					{
						LoadAssetAsUnityResourceAsync<UnityEngine.Mesh>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.StreamingAssetsAssetBundle:
					{
						LoadAssetAsStreamingAssetsAssetBundleAsync<UnityEngine.Mesh>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.DownloadableAssetBundle:
					{
						LoadAssetAsDownlodableAssetBundleAsync<UnityEngine.Mesh>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.LocalAssetBundle:
					{
						LoadAssetAsLocalAssetBundleAsync<UnityEngine.Mesh>(name, lod, translatedCallback, otherParams);
					}
					break;
				default:
					{
						// An unsupported source type still answers, with null on a later
						// main-thread pass. The fallback chains and the background waits depend on
						// getting this answer.
						if (callback != null)
						{
							Dispatcher.Add(delegate()
							{
								callback(null);
							});
						}
					}
					break;
			}
		}

		/// <summary>
		/// Fires off a load asset, the appropriate method to load the asset.
		/// 
		/// Warning: In many cases (if not all) this must be run on the main thread!
		/// </summary>
		private void LoadTextureAsyncSwitch(string name, int? lod, Action<LODTexture> callback, LODResourceSourceTypes sourceType, string textureFormat = null, LODResourceLoadParams otherParams = null)
		{
			Action<LODSimpleResource<UnityEngine.Texture>> translatedCallback =
				delegate(LODSimpleResource<UnityEngine.Texture> resource)
				{
					callback(resource as LODTexture);
				};

			switch (sourceType)
			{
				case LODResourceSourceTypes.UnityResource:
					{
						LoadAssetAsUnityResourceAsync<UnityEngine.Texture>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.StreamingAssetsAssetBundle:
					{
						LoadAssetAsStreamingAssetsAssetBundleAsync<UnityEngine.Texture>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.DownloadableAssetBundle:
					{
						LoadAssetAsDownlodableAssetBundleAsync<UnityEngine.Texture>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.LocalAssetBundle:
					{
						LoadAssetAsLocalAssetBundleAsync<UnityEngine.Texture>(name, lod, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.StreamingAssetsFile:
					{
						// The raw file sources take the caller's callback directly, because they
						// already build a texture wrapper.
						LoadTextureAsStreamingAssetsFileAsync(name, lod, callback, textureFormat, otherParams);
					}
					break;
				case LODResourceSourceTypes.DownloadableFile:
					{
						LoadTextureAsDownloadableFileAsync(name, lod, callback, textureFormat, otherParams);
					}
					break;
				case LODResourceSourceTypes.LocalFile:
					{
						LoadTextureAsLocalFileAsync(name, lod, callback, textureFormat, otherParams);
					}
					break;
				default:
					{
						// Texture sources without a case here report null on the main thread, so
						// the priority walk moves on to the next source.
						if (callback != null)
						{
							Dispatcher.Add(delegate()
							{
								callback(null);
							});
						}
					}
					break;
			}
		}

		/// <summary>
		/// Fires off a load game object, the appropriate method to load the asset.
		/// 
		/// Warning: In many cases (if not all) this must be run on the main thread!
		/// </summary>
		private void LoadGameObjectAsyncSwitch(string name, Action<LODGameObject> callback, LODResourceSourceTypes sourceType, LODResourceLoadParams otherParams = null)
		{
			Action<LODSimpleResource<UnityEngine.GameObject>> translatedCallback =
				delegate(LODSimpleResource<UnityEngine.GameObject> resource)
				{
					callback(resource as LODGameObject);
				};
			// Game objects can only come from asset bundles. A Unity resource falls to the default
			// case and gets null.
			switch (sourceType)
			{
				case LODResourceSourceTypes.StreamingAssetsAssetBundle:
					{
						// The LOD is always null here, so no LOD suffix is added to game object
						// names.
						LoadAssetAsStreamingAssetsAssetBundleAsync<UnityEngine.GameObject>(name, null, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.DownloadableAssetBundle:
					{
						LoadAssetAsDownlodableAssetBundleAsync<UnityEngine.GameObject>(name, null, translatedCallback, otherParams);
					}
					break;
				case LODResourceSourceTypes.LocalAssetBundle:
					{
						LoadAssetAsLocalAssetBundleAsync<UnityEngine.GameObject>(name, null, translatedCallback, otherParams);
					}
					break;
				default:
					{
						if (callback != null)
						{
							Dispatcher.Add(delegate()
							{
								callback(null);
							});
						}
					}
					break;
			}
		}


		/// <summary>
		/// Walk through the source types in the priority list and return the first one
		/// that returns a valid resource.
		/// </summary>
		private void LoadMeshAsyncSourceLookup(string name, int? lod, Action<LODMesh> callback,
											   LODResourceSourceTypes? sourceType = null,
											   LODResourceLoadParams otherParams = null)
		{
			if (sourceType == null)
			{
				sourceType = Helper.DefaultMeshSourceType;
			}

			// If the helper gives a default, the priority list is never used. With no default,
			// every source in the list is tried in turn.
			if (sourceType != null)
			{
				LoadMeshAsyncSwitch(name, lod, callback, (LODResourceSourceTypes)sourceType, otherParams);
			}
			else
			{
				IEnumerator<LODResourceSourceTypes> enumerator = Helper.MeshSourceTypePriorityList.GetEnumerator();
				Action<LODMesh> step = null;

				// Each step gets the previous source's result. The first non-null result stops the
				// walk, and when the list runs out the caller gets null.
				step = delegate(LODMesh resource)
				{
					if (resource != null)
					{
						callback(resource);
					}
					else if (enumerator.MoveNext())
					{
						LODResourceSourceTypes currentSetting = enumerator.Current;
						LoadMeshAsyncSwitch(name, lod, step, currentSetting, otherParams);
					}
					else
					{
						callback(null);
					}
				};

				// The walk starts with a null result so that the first source in the list is
				// tried.
				step(null);
			}
		}

		/// <summary>
		/// Walk through the source types in the priority list and return the first one
		/// that returns a valid resource.
		/// </summary>
		private void LoadTextureAsyncSourceLookup(string name, int? lod, Action<LODTexture> callback,
												  LODResourceSourceTypes? sourceType = null, string textureFormat = null,
												  LODResourceLoadParams otherParams = null)
		{
			if (sourceType == null)
			{
				sourceType = Helper.DefaultTextureSourceType;
			}

			// A source type given by the caller, or a default one, means only that source is
			// tried.
			if (sourceType != null)
			{
				LoadTextureAsyncSwitch(name, lod, callback, (LODResourceSourceTypes)sourceType, textureFormat, otherParams);
			}
			else
			{
				IEnumerator<LODResourceSourceTypes> enumerator = Helper.TextureSourceTypePriorityList.GetEnumerator();
				Action<LODTexture> step = null;

				// Sources are tried in list order until one returns a texture. The enumerator is
				// shared across the steps, so each source is tried once.
				step = delegate(LODTexture resource)
				{
					if (resource != null)
					{
						callback(resource);
					}
					else if (enumerator.MoveNext())
					{
						LODResourceSourceTypes currentSetting = enumerator.Current;
						LoadTextureAsyncSwitch(name, lod, step, currentSetting, textureFormat, otherParams);
					}
					else
					{
						callback(null);
					}
				};

				step(null);
			}
		}
	}
}
