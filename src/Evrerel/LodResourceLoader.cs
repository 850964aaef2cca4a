/*
 * Loads meshes, textures, materials, game objects and mesh-plus-material pairs at a requested
 * level of detail, and returns each as a load work that is either already completed or completes
 * later. A simple load runs through a chain of layers: cache lookup, then a fallback walk over
 * lower LODs, then a fallback walk over source types, then one loader per source (Unity resources,
 * asset bundles, or texture files). Materials are built by loading their textures one after
 * another, and mesh-and-material pairs wait for both halves. Callers get reference-counted
 * wrappers registered in LodResourceCache, and disposal is deferred to the Dispatcher. Enqueue
 * variants pass work through a shared queue unless the cache can already serve it. Across the
 * class, a callback fires only when completion happens after the method has returned; on
 * synchronous completion the caller reads IsCompleted and LoadedResource instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using Evrerel.Network;

using Object = UnityEngine.Object;

namespace Evrerel
{
	public class LodResourceLoader
	{
		/// <summary>
		/// Process-wide shared instance; each instance still owns its own queue and Helper, so
		/// loads on other instances are not serialized with this one.
		/// </summary>
		private static LodResourceLoader mainLoader = new LodResourceLoader();

		public static LodResourceLoader MainLoader { get { return mainLoader; } }

		/// <summary>
		/// Serializes the Enqueue* loads of this instance; ClearLoadQueue and
		/// IsProcessingEnqueuedLoads only see this queue.
		/// </summary>
		private readonly AsyncWorkQueue loadQueue = new AsyncWorkQueue();


		public LodResourceLoader()
		{
			// Every path, LOD and source-type decision below is read from Helper at call time, so
			// replacing it affects later loads.
			Helper = new LodResourceLoaderHelper();
		}


		#region Loaders as Utils 

		/// <summary>
		/// Returns a fresh ref-counted wrapper around the cached entry, so each caller disposes its
		/// own handle; returns null on a cache miss.
		/// </summary>
		private LodResource<T> GetCachedResource<T>(string name, int? lod) where T : class
		{
			var lodResource = LodResourceCache.GetResource<T>(name, lod);
			if (lodResource != null)
			{
				return new RefCountedLodResource<T>(lodResource);
			}
			return lodResource;
		}

		/// <summary>
		/// Wraps a newly loaded or cached resource and exposes it under customLod. Null input gives
		/// null.
		/// </summary>
		private LodResource<T> IncrementResourceRefCountInCache<T>(LodResource<T> resource, int? customLod) where T : class
		{
			if (resource == null)
				return null;

			// If an entry with this name and LOD is already cached, the new resource is not
			// registered; the wrapper shares the cached original instead.
			if (LodResourceCache.HasResource<T>(resource.Name, resource.Lod))
			{
				resource = new RefCountedLodResource<T>(LodResourceCache.GetResource<T>(resource.Name, resource.Lod), customLod);
			}
			else
			{
				// The temporary increment and matching decrement around the wrapper constructor,
				// which increments once more, leave a net count of one, owned by the new wrapper.
				LodResourceCache.IncrementRefCount(resource);
				var lodResource = new RefCountedLodResource<T>(resource, customLod);
				LodResourceCache.DecrementRefCount(resource);

				resource = lodResource;
			}
			return resource;
		}

		#endregion


		#region Load

		/// <summary>
		/// Supplies naming, paths, default source types and the LOD lookup table; the constructor
		/// sets a default instance.
		/// </summary>
		public LodResourceLoaderHelper Helper { get; set; }


		#region Load Async


		#region Shortcuts

		/// <summary>
		/// Public shortcuts merge the positional arguments into otherParams and cast the internal
		/// work to its public type. The returned work may already be completed, in which case the
		/// callback is not called.
		/// </summary>
		public LodResourceLoadWork<LodResource<Mesh>> LoadMeshAsync(string name, int? lod, Action<LodResource<Mesh>> callback, ResourceSourceType? sourceType = null, LodMeshLoadParams otherParams = null)
		{
			otherParams = TuneLoadMeshParamsInternal(name, lod, sourceType, otherParams);
			return LoadSimpleResourceAsync<Mesh>(otherParams, callback) as LodResourceLoadWork<LodResource<Mesh>>;
		}

		public LodResourceLoadWork<LodResource<Texture>> LoadTextureAsync(string name, int? lod, Action<LodResource<Texture>> callback, ResourceSourceType? sourceType = null, LodTextureLoadParams otherParams = null)
		{
			otherParams = TuneLoadTextureParamsInternal(name, lod, sourceType, otherParams);
			return LoadSimpleResourceAsync<Texture>(otherParams, callback) as LodResourceLoadWork<LodResource<Texture>>;
		}

		public LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(string shaderName, string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
		{
			// Adapts the caller's callback to the internal LodMaterial callback type.
			Action<LodMaterial> tmpCallback = (resource) => { if (callback != null) callback(resource); };
			otherParams = TuneLoadMaterialParamsInternal(name, lod, sourceType, shaderName, null, otherParams);
			return LoadMaterialAsync(otherParams, tmpCallback) as LodResourceLoadWork<LodResource<Material>>;
		}

		public LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(Material materialToFill, string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
		{
			Action<LodMaterial> tmpCallback = (resource) => { if (callback != null) callback(resource); };
			otherParams = TuneLoadMaterialParamsInternal(name, lod, sourceType, null, materialToFill, otherParams);
			return LoadMaterialAsync(otherParams, tmpCallback) as LodResourceLoadWork<LodResource<Material>>;
		}

		/// <summary>
		/// The mesh is loaded under optionalMeshName when it is given, otherwise under name; the
		/// material and its textures always use name. The two source-type arguments apply
		/// separately to the mesh and to the material textures.
		/// </summary>
		public LodResourceLoadWork<LodMeshAndMaterial> LoadMeshAndMaterialAsync(string shaderName, string name, string optionalMeshName, int? lod, Action<LodMeshAndMaterial> callback, ResourceSourceType? meshSourceType = null, ResourceSourceType? materialTextureSourceType = null, LodMeshLoadParams otherMeshParams = null, LodMaterialLoadParams otherMaterialParams = null)
		{
			otherMeshParams = TuneLoadParamsInternal<LodMeshLoadParams>(optionalMeshName ?? name, lod, meshSourceType, otherMeshParams);
			otherMaterialParams = TuneLoadParamsInternal<LodMaterialLoadParams>(name, lod, materialTextureSourceType, otherMaterialParams);
			if (otherMaterialParams.ShaderName == null)
				otherMaterialParams.ShaderName = shaderName;
			return LoadMeshAndMaterialAsync(otherMeshParams, otherMaterialParams, callback) as LodResourceLoadWork<LodMeshAndMaterial>;
		}

		/// <summary>
		/// GameObject has no default source type and no priority list, so unless a source type is
		/// given, the load completes at once with no resource.
		/// </summary>
		public LodResourceLoadWork<LodResource<GameObject>> LoadGameObjectAsync(string name, int? lod, Action<LodResource<GameObject>> callback, ResourceSourceType? sourceType = null, LodGameObjectLoadParams otherParams = null)
		{
			otherParams = TuneLoadGameObjectParamsInternal(name, lod, sourceType, otherParams);
			return LoadSimpleResourceAsync<GameObject>(otherParams, callback) as LodResourceLoadWork<LodResource<GameObject>>;
		}

		private static LodMeshLoadParams TuneLoadMeshParamsInternal(string name, int? lod, ResourceSourceType? sourceType, LodMeshLoadParams loadParams)
		{
			return TuneLoadParamsInternal<LodMeshLoadParams>(name, lod, sourceType, loadParams);
		}

		private static LodTextureLoadParams TuneLoadTextureParamsInternal(string name, int? lod, ResourceSourceType? sourceType, LodTextureLoadParams loadParams)
		{
			return TuneLoadParamsInternal<LodTextureLoadParams>(name, lod, sourceType, loadParams);
		}

		private static LodGameObjectLoadParams TuneLoadGameObjectParamsInternal(string name, int? lod, ResourceSourceType? sourceType, LodGameObjectLoadParams loadParams)
		{
			return TuneLoadParamsInternal<LodGameObjectLoadParams>(name, lod, sourceType, loadParams);
		}

		/// <summary>
		/// Positional shaderName and materialToFill only fill gaps; values already set in
		/// loadParams take precedence.
		/// </summary>
		private static LodMaterialLoadParams TuneLoadMaterialParamsInternal(string name, int? lod, ResourceSourceType? sourceType, string shaderName, Material materialToFill, LodMaterialLoadParams loadParams)
		{
			loadParams = TuneLoadParamsInternal<LodMaterialLoadParams>(name, lod, sourceType, loadParams);
			if (loadParams.ShaderName == null)
				loadParams.ShaderName = shaderName;
			if (loadParams.MaterialToFill == null)
				loadParams.MaterialToFill = materialToFill;
			return loadParams;
		}

		/// <summary>
		/// Values already set in loadParams always win, and a supplied loadParams object is
		/// modified in place. Example: otherParams.Lod = 2 with lod = 3 keeps Lod at 2;
		/// otherParams.Lod = null with lod = 3 sets it to 3. A null loadParams becomes a new T.
		/// </summary>
		private static T TuneLoadParamsInternal<T>(string name, int? lod, ResourceSourceType? sourceType, T loadParams) where T : LodResourceLoadParams, new()
		{
			if (loadParams == null) loadParams = new T();

			if (loadParams.Name == null) loadParams.Name = name;

			if (lod.HasValue && !loadParams.Lod.HasValue)
				loadParams.Lod = lod;

			if (sourceType.HasValue && !loadParams.SourceType.HasValue)
				loadParams.SourceType = sourceType;

			return loadParams;
		}
		#endregion


		#region Material and Texture Helpers

		/// <summary>
		/// Builds a material and fills its texture slots one at a time. Each texture is requested
		/// only after the previous one finished, through loadNextTex. The work completes with a
		/// LodMaterial that owns the loaded textures, or with nothing if the shader is missing or
		/// the load is canceled.
		/// </summary>
		private ILoadWorkInternal LoadMaterialAsync(LodMaterialLoadParams loadParams, Action<LodMaterial> callback)
		{
			var work = CreateLoadWork<Material>();

			string shaderName = loadParams.ShaderName;
			string name = loadParams.Name;
			int? lod = loadParams.Lod;
			ResourceSourceType? sourceType = loadParams.SourceType;
			Material material = loadParams.MaterialToFill;
			// Without MaterialToFill, a new material is created from ShaderName. An unknown or
			// null shader name completes the work without a resource, and the callback is not
			// called.
			if (material == null)
			{
				Shader shader = (shaderName != null) ? Shader.Find(shaderName) : null;
				if (shader == null)
				{
					work.MarkCompleted();
					return work;
				}
				material = new Material(shader);
			}

			// Keyed by texture resource name; it becomes the LodMaterial's children, which are
			// disposed together with it.
			var childResources = new Dictionary<string, IDisposable>();


			var texToLoad = new List<string>(); //List of shader texture names
			// Only the listed properties that this material's shader actually has are loaded;
			// others are skipped silently.
			var matTextureNames = loadParams.MaterialTextureNames ?? Helper.MaterialTextureNames;
			for (int i = 0; i < matTextureNames.Count; ++i)
			{
				var matTexName = matTextureNames[i]; //Property name
				string texName = Helper.GetShaderTextureName(matTexName);
				if (material.HasProperty(texName))
				{
					texToLoad.Add(matTexName);
				}
			}

			// Stays false during the synchronous first pass, so a material that completes entirely
			// from cache does not call back; the caller reads the completed work instead.
			bool asyncCallback = false;
			int checkIndex = 0;

			Action<int> loadNextTex = null; //To allow it referencing itself
			// Called with the index of the texture to load next. Index texToLoad.Count, or a
			// canceled work, ends the chain.
			Action<int> loadTexList = (i) =>
			{
				if (i >= texToLoad.Count || work.IsCanceled)
				{
					// On cancel, only a material created here is destroyed. Setting material to
					// null also tells late texture callbacks to dispose what they receive.
					if (work.IsCanceled && material != null)
					{
						// If the material is not a new instance, do not destroy it if work is canceled.
						if (material != loadParams.MaterialToFill)
							UnityEngine.Object.Destroy(material);
						material = null;

						foreach (var child in childResources)
							if (child.Value != null)
								child.Value.Dispose();
					}

					// The IsCompleted check stops a second end-of-list call from building and
					// reporting a second LodMaterial.
					if (!work.IsCanceled && !work.IsCompleted)
					{
						//Last
						var lodMaterial = new LodMaterial(material, loadParams.Name, lod, childResources.Values, material == loadParams.MaterialToFill);
						work.SetLoadedResource(lodMaterial);
						work.MarkCompleted();

						if (callback != null && asyncCallback)
							callback(lodMaterial);
					}
					return;
				}

				// The default texture resource name is derived from the material name and the
				// property, e.g. the material name combined with the main texture property.
				string texName = Helper.CombineMaterialTextureName(name, texToLoad[i], typeof(Texture));
				string shaderTexName = Helper.GetShaderTextureName(texToLoad[i]);

				// Per-property params can override the texture's name, source, offset and scale. A
				// Name set here wins over texName because TuneLoadParamsInternal keeps existing
				// values.
				LodMaterialTextureLoadParams texOtherParams = null;
				if (loadParams.MaterialTextureNameToParams != null)
					loadParams.MaterialTextureNameToParams.TryGetValue(texToLoad[i], out texOtherParams);

				Action<LodResource<Texture>> asyncCheckCallback = (resource) =>
				{
					// Material is null only after a cancel or a finished chain, so a late texture
					// is released here instead of leaking.
					if (material == null) //Is stopped
					{
						if (resource != null)
							resource.Dispose();
						resource = null; //For crash detection
						return;
					}

					// A null result is stored as a null entry so the slot is recorded, and the
					// material keeps its existing texture. A later non-null result for a key that
					// is already present is not applied.
					if (resource == null)
						childResources[texName] = resource;
					else if (!childResources.ContainsKey(texName))
					{
						childResources[texName] = resource;
						SetTextureForMaterialInternal(resource.Asset, shaderTexName, material, texOtherParams);
					}

					// Advances only when this texture is the one being waited for. If the same
					// callback arrives twice, for example once directly and once from the loader,
					// the chain does not move on twice.
					if (checkIndex == i)
					{
						checkIndex = i + 1;
						loadNextTex(checkIndex);
					}
				};

				var workTex = LoadTextureAsync(texName, lod, asyncCheckCallback, sourceType, texOtherParams);
				// A texture that completed synchronously is handled at once, which recurses into
				// the next texture; otherwise the texture work becomes a dependency of the
				// material work.
				if (workTex.IsCompleted)
				{
					asyncCheckCallback(workTex.LoadedResource);
				}
				else
				{
					work.AddDependency(workTex);
				}
			};

			loadNextTex = loadTexList;
			// Starts the chain at index 0. If every texture is served synchronously, the whole
			// material is complete before the line below runs.
			loadNextTex(checkIndex);

			asyncCallback = true;

			return work;
		}

		/// <summary>
		/// Assigns the texture and then applies offset and scale. Per-texture params override
		/// Helper defaults, and when both are null the current material value is left alone.
		/// </summary>
		private void SetTextureForMaterialInternal(Texture texture, string shaderTexName, Material material, LodMaterialTextureLoadParams texParams)
		{
			material.SetTexture(shaderTexName, texture);

			var offset = Helper.DefaultMaterialTextureOffset;
			var scale = Helper.DefaultMaterialTextureScale;

			if (texParams != null)
			{
				if (texParams.TextureOffset.HasValue)
					offset = texParams.TextureOffset;
				if (texParams.TextureScale.HasValue)
					scale = texParams.TextureScale;
			}

			if (offset.HasValue)
				material.SetTextureOffset(shaderTexName, offset.Value);
			if (scale.HasValue)
				material.SetTextureScale(shaderTexName, scale.Value);

		}

		#endregion


		#region LoadMeshAndMaterial

		/// <summary>
		/// Starts the mesh and material loads together and completes once both have reported. If
		/// either half is missing, the other half is disposed and the result is null, so partial
		/// pairs are never returned.
		/// </summary>
		private ILoadWorkInternal LoadMeshAndMaterialAsync(LodMeshLoadParams meshParams, LodMaterialLoadParams materialParams, Action<LodMeshAndMaterial> callback)
		{
            var work = CreateLoadWork<MeshAndMaterial>();

			LodResource<Mesh> meshResource = null;
			LodResource<Material> materialResource = null;

			bool meshIsDone = false;
			bool materialIsDone = false;
			bool asyncCallback = false;

			// Runs once both halves are known; success requires both to be non-null.
			Action finalCallback = () =>
			{
				bool success = meshResource != null && materialResource != null;

				if (!success)
				{
					if (meshResource != null)
					{
						meshResource.Dispose();
						meshResource = null; //For crash detection
					}

					if (materialResource != null)
					{
						materialResource.Dispose();
						materialResource = null; //For crash detection
					}
				}

				// Guards against completing twice if this callback is reached again.
				if (!work.IsCompleted)
				{
					var materialAndMesh = success ? new LodMeshAndMaterial(meshResource, materialResource) : null;
					work.SetLoadedResource(materialAndMesh);
					work.MarkCompleted();

					if (callback != null && asyncCallback)
					{
						callback(materialAndMesh);
					}
				}
			};

			Action<LodResource<Mesh>> meshCallback = (meshRes) =>
			{
				meshIsDone = true;
				meshResource = meshRes;

				// Whichever half finishes second triggers the final step; a canceled work never
				// reaches it, so halves that arrive after a cancel are simply stored.
				if (materialIsDone && !work.IsCanceled)
				{
					finalCallback();
				}
			};

			Action<LodResource<Material>> materialCallback = (matRes) =>
			{
				materialIsDone = true;
				materialResource = matRes;

				if (meshIsDone && !work.IsCanceled)
				{
					finalCallback();
				}
			};

			var workMesh = LoadMeshAsync(meshParams.Name, meshParams.Lod, meshCallback, meshParams.SourceType, meshParams);
			var workMaterial = LoadMaterialAsync(materialParams.ShaderName, materialParams.Name, materialParams.Lod, materialCallback, materialParams.SourceType, materialParams);


			// Halves that finished synchronously are fed to their callbacks directly, because the
			// inner loads do not call back for synchronous completion.
			if (workMesh.IsCompleted)
			{
				meshCallback(workMesh.LoadedResource);
			}
			else
			{
				work.AddDependency(workMesh);
			}

			if (workMaterial.IsCompleted)
			{
				materialCallback(workMaterial.LoadedResource);
			}
			else
			{
				work.AddDependency(workMaterial);
			}

			// From here on, completion is asynchronous and the caller's callback is used.
			asyncCallback = true;

			return work;
		}

		#endregion


		#region LoadSimpleResourceAsync

		/// <summary>
		/// Dispatches to the loader for a known source type. Asset-bundle and Unity-resource
		/// sources work for any T; the file sources exist only for Texture. Any other combination,
		/// including a null source type, completes at once with no resource.
		/// </summary>
		private ILoadWorkInternal LoadSimpleResourceAsyncSwitch<T>(LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			if (loadParams.SourceType.HasValue)
			{
				switch (loadParams.SourceType)
				{
					case ResourceSourceType.UnityResource:
						return LoadAssetAsUnityResourceAsync(loadParams, callback);

					case ResourceSourceType.StreamingAssetsAssetBundle:
						return LoadAssetAsStreamingAssetsAssetBundleAsync(loadParams, callback);

					case ResourceSourceType.DownloadableAssetBundle:
						return LoadAssetAsDownlodableAssetBundleAsync(loadParams, callback);

					case ResourceSourceType.LocalAssetBundle:
						return LoadAssetAsLocalAssetBundleAsync(loadParams, callback);
				}
			}

			// The file loaders produce LodTexture, so the callback is adapted back to the generic
			// type.
			if (typeof(T) == typeof(Texture))
			{
				var tmpCallback = new Action<LodTexture>((texRes) => { if (callback != null) callback(texRes as LodSimpleResource<T>); });

				switch (loadParams.SourceType)
				{
					case ResourceSourceType.StreamingAssetsFile:
						return LoadTextureAsStreamingAssetsFileAsync(loadParams as LodTextureLoadParams, tmpCallback);

					case ResourceSourceType.DownloadableFile:
						return LoadTextureAsDownloadableFileAsync(loadParams as LodTextureLoadParams, tmpCallback);

					case ResourceSourceType.LocalFile:
						return LoadTextureAsLocalFileAsync(loadParams as LodTextureLoadParams, tmpCallback);
				}
			}

			// Unsupported source for this type: the work is returned already completed with
			// nothing loaded.
			var work = CreateLoadWork<T>();
			work.MarkCompleted();
			return work;
		}
		/// <summary>
		/// Picks a source type and loads from it. An explicit SourceType, or the Helper default for
		/// Mesh or Texture, is used directly. Otherwise the type's priority list is tried in order
		/// until one source yields a resource.
		/// </summary>
		private ILoadWorkInternal LoadSimpleResourceAsyncSourceLookup<T>(LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			var sourceType = loadParams.SourceType;
			if (sourceType == null)
				sourceType = GetDefaultSourceType(typeof(T));

			if (sourceType != null)
			{
				loadParams.SourceType = sourceType;
				return LoadSimpleResourceAsyncSwitch(loadParams, callback);
			}

			var work = CreateLoadWork<T>();
			// Only Mesh and Texture have priority lists; for other types with no source type the
			// work completes empty.
			var sourceTypeEnumerator = GetSourceTypePriorityList(typeof (T));

			if (sourceTypeEnumerator == null)
			{
				work.MarkCompleted();
				return work;
			}

			bool asyncCallback = false;
			Action<LodSimpleResource<T>> step = null;
			// Each pass tries the next source. A synchronous result either ends the loop, when it
			// is non-null, or moves on to the next source, when it is null. An asynchronous load
			// breaks out, and this step is re-entered as that load's callback with its result.
			step = (resource) =>
			{
				bool success = true;
				if (!work.IsCanceled)
				{
					// LoadParams.SourceType is overwritten on each try, so after the walk it holds
					// the last source attempted.
					while (resource == null && sourceTypeEnumerator.MoveNext())
					{
						sourceType = loadParams.SourceType = sourceTypeEnumerator.Current;
						var loadWork = LoadSimpleResourceAsyncSwitch(loadParams, step);
						if (loadWork.IsCompleted)
						{
							// A source loader's work holds LodResource<T>, so it is cast back to
							// read the synchronous result.
							resource = (loadWork as LodResourceLoadWork<LodResource<T>>).LoadedResource as LodSimpleResource<T>;
						}
						else
						{
							work.AddDependency(loadWork);
							success = false;
							break;
						}
					}
				}

				// Reached when a resource is found or the list is exhausted; an exhausted list
				// completes with null.
				if (success && !work.IsCanceled)
				{
					//Last
					work.SetLoadedResource(resource);
					work.MarkCompleted();

					if (callback != null && asyncCallback)
						callback(resource);
				}
			};
			step(null);

			asyncCallback = true;

			return work;
		}

		/// <summary>
		/// Null from Helper or for other types means no default, which sends SourceLookup to the
		/// priority list.
		/// </summary>
		private ResourceSourceType? GetDefaultSourceType(Type type)
		{
			if (type == typeof(Mesh))
			{
				return Helper.DefaultMeshSourceType;
			}

			if (type == typeof(Texture))
			{
				return Helper.DefaultTextureSourceType;
			}

			return null;
		}

		/// <summary>
		/// Returns a fresh enumerator on each call, so each lookup walks the list from the start.
		/// </summary>
		private IEnumerator<ResourceSourceType> GetSourceTypePriorityList(Type type)
		{
			if (type == typeof(Mesh))
			{
				return ((IEnumerable<ResourceSourceType>)Helper.MeshSourceTypePriorityList).GetEnumerator();
			}

			if (type == typeof(Texture))
			{
				return ((IEnumerable<ResourceSourceType>)Helper.TextureSourceTypePriorityList).GetEnumerator();
			}

			return null;
		}

		/// <summary>
		/// Tries a sequence of LODs from EnumerateLodsToLookup until one yields a resource. Lookup
		/// is skipped, and the requested LOD is loaded as is, when lookup is disabled, no LOD is
		/// given, or a custom full name fixes the path.
		/// </summary>
		private ILoadWorkInternal LoadSimpleResourceAsyncLodLookup<T>(LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			ILoadWorkInternal work = null;
			int? lod = loadParams.Lod;
			// A CustomFullName already names one exact file, so changing the LOD would not change
			// what gets loaded.
			if (!Helper.ResourceLODLookupEnabled || !lod.HasValue || loadParams.CustomFullName != null)
			{
				work = LoadSimpleResourceAsyncSourceLookup(loadParams, callback);
			}
			else
			{
				work = CreateLoadWork<T>();
				var lodEnumerator = EnumerateLodsToLookup(lod.Value).GetEnumerator();

				bool asyncCallback = false;
				// Each LOD attempt restores the caller's original source type, so the source walk
				// starts again for every LOD instead of reusing the last source tried.
				var originalSourceType = loadParams.SourceType;
				Action<LodSimpleResource<T>> step = null; //To allow it referencing itself
				step = (resource) =>
				{
					bool success = true;
					if (!work.IsCanceled)
					{
						while (resource == null && lodEnumerator.MoveNext())
						{
							var searchLod = lodEnumerator.Current;
							loadParams.Lod = searchLod;
							loadParams.SourceType = originalSourceType;
							lod = searchLod;

							var loadWork = LoadSimpleResourceAsyncSourceLookup(loadParams, step);
							if (loadWork.IsCompleted)
							{
								resource = (loadWork as LodResourceLoadWork<LodResource<T>>).LoadedResource as LodSimpleResource<T>;
							}
							else
							{
								work.AddDependency(loadWork);
								success = false;
								break;
							}
						}
					}

					if (success && !work.IsCanceled)
					{
						//Last
						work.SetLoadedResource(resource);
						work.MarkCompleted();

						if (callback != null && asyncCallback)
							callback(resource);
					}
				};

				step(null);

				asyncCallback = true;
			}

			return work;
		}


		/// <summary>
		/// Yields the listed LODs at or below originalLod in descending order, and then null as a
		/// last resort. Example: with the list [0, 2, 4] and originalLod 3, the scan stops at index
		/// 2 and yields 2, then 0, then null. With originalLod 4 it yields 4, 2, 0, null. With
		/// originalLod -1 it yields only null. Lookup disabled yields nothing.
		/// </summary>
		private IEnumerable<int?> EnumerateLodsToLookup(int originalLod)
		{
			if (Helper.ResourceLODLookupEnabled)
			{
				int lodIndex = 0;

				var lods = Helper.ResourceLookupSortedLODList;

				//Searching for sorted[i-1] <= originalLod < sorted[i]
				for (lodIndex = 0; lodIndex < lods.Length; ++lodIndex)
				{
					// The list must be sorted ascending for this scan to find the first entry
					// greater than originalLod.
					if (originalLod < lods[lodIndex])
						break;
				}
				//If every value is small then lodIndex == sorted.Length

				//Now decrementing lodIndex to get in reverse order to search for optimal solution
				while (lodIndex >= 0)
				{
					--lodIndex;
					// Index -1 stands for the LOD-less resource, which is yielded as null.
					yield return (lodIndex >= 0) ? (int?)lods[lodIndex] : null; //If sorted[-1] == infinity
				}
			}
		}
		#endregion


		#region Done


		//no lod -> (name, lod) -> (name, null) -> (name, fallbackLod)

		private ILoadWorkInternal LoadSimpleResourceAsyncCacheLookup<T>(LodSimpleResourceLoadParams loadParams, Func<LodSimpleResourceLoadParams, Action<LodResource<T>>, ILoadWorkInternal> loadFunction, Action<LodResource<T>> callback) where T : UnityEngine.Object
		{
			// Outermost layer of a simple load. It serves a cache hit as an already-completed
			// work. Otherwise it runs loadFunction and wraps the loaded resource into ref-counted
			// handles registered in the cache. Null params give an empty completed work.
			ILoadWorkInternal work = null;
            if (loadParams == null)
            {
                work = CreateLoadWork<T>();
                work.MarkCompleted();
                return work;
            }

			var name = loadParams.Name;
			var lod = loadParams.Lod;

			// A hit needs the exact name and requested LOD; a resource cached under a fallback LOD
			// is found only through the second registration below.
			var cachedResource = GetCachedResource<T>(name, lod);
			if (cachedResource != null)
			{
				work = CreateLoadWork<T>();
				work.SetLoadedResource(cachedResource);
				work.MarkCompleted();
				return work;
			}

			//Clean resource, need to load

			bool asyncCallback = false;
			// Replaces the loaded resource in the work with a wrapper, so the caller owns a handle
			// whose Dispose releases the cache reference.
			Action<LodResource<T>> loadNextResCallback = (resArg) =>
			{
				if (!work.IsCanceled)
				{
					//Resource is loaded at this point
					if (resArg != null)
					{
						//Each user of the Resource will have its own wrapper, which will decrement the ref count in Dispose()

						var origResource = resArg;

						// First registration: the resource becomes reachable under the requested
						// LOD, or under null when no LOD was asked for.
						resArg = IncrementResourceRefCountInCache(resArg, lod);

						// When the LOD lookup fell back, for example from a request for 3 to a
						// result of 2, a second wrapper is made under the actual LOD 2, so later
						// requests for 2 hit the cache too.
						if (origResource.Lod != lod)
						//Original Resource can have the same lod, but will have lower Lod if it is lookup result
						//Or input lod is null, but origResource.Lod is full lod - so there is RefCountedResource wrapping with null lod
							resArg = IncrementResourceRefCountInCache(resArg, origResource.Lod);
					}

					work.SetLoadedResource(resArg);

					if (callback != null && asyncCallback)
						callback(resArg);
				}
			};

			//Loads
			work = loadFunction(loadParams, loadNextResCallback);

			// A synchronous load did not call back, so the wrapping is applied here, before the
			// caller sees the work.
			if (work.IsCompleted)
			{
                loadNextResCallback((work as LodResourceLoadWork<LodResource<T>>).LoadedResource);
			}

			asyncCallback = true;

			return work;
		}


		/// <summary>
		/// Joins the cache layer to the LOD layer; the lambda only adapts the callback type between
		/// them.
		/// </summary>
		private ILoadWorkInternal LoadSimpleResourceAsync<T>(LodSimpleResourceLoadParams loadParams, Action<LodResource<T>> callback) where T : UnityEngine.Object
		{
			return LoadSimpleResourceAsyncCacheLookup(loadParams, (paramsArg, callbackArg) => { return LoadSimpleResourceAsyncLodLookup<T>(paramsArg, (resArg) =>
			{
					callbackArg(resArg);
				} ); }, callback);
		}
		#endregion

		#endregion

		#region Load Async Enqueue

		#region Shortcuts

		/// <summary>
		/// Enqueue variants run the same load as the Load* methods, but through the loader's queue,
		/// so queued loads start one after another. A load already in the cache skips the queue.
		/// </summary>
		public LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsync(string name, int? lod, Action<LodResource<Mesh>> callback, ResourceSourceType? sourceType = null, LodMeshLoadParams otherParams = null)
		{
			otherParams = TuneLoadMeshParamsInternal(name, lod, sourceType, otherParams);
			// The work handed to the queue reuses the already-tuned otherParams, so the deferred
			// load sees the same parameters.
			return EnqueueLoadSimpleResource<Mesh>(otherParams,(callbackArg) =>
			{
                return LoadSimpleResourceAsync<Mesh>(otherParams,  callbackArg);
            }, callback) as LodResourceLoadWork<LodResource<Mesh>>;
		}


		public LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsync(string name, int? lod, Action<LodResource<Texture>> callback, ResourceSourceType? sourceType = null, LodTextureLoadParams otherParams = null)
		{
			otherParams = TuneLoadTextureParamsInternal(name, lod, sourceType, otherParams);
			return EnqueueLoadSimpleResource<Texture>(otherParams,(callbackArg) =>
			{
                return LoadSimpleResourceAsync<Texture>(otherParams,  callbackArg);
            }, callback) as LodResourceLoadWork<LodResource<Texture>>;
		}


		public LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(string shaderName, string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
		{
			otherParams = TuneLoadMaterialParamsInternal(name, lod, sourceType, shaderName, null, otherParams);

			// Calls the public LoadMaterialAsync again; re-tuning the already-tuned params changes
			// nothing, because every field it could fill is already set.
			return EnqueueLoadMaterial(otherParams, (callbackArg) =>
													 {
                                                         return LoadMaterialAsync(shaderName, name,  lod, callbackArg, sourceType, otherParams);
                                                     }, callback) as LodResourceLoadWork<LodResource<Material>>;
		}

		public LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(UnityEngine.Material materialToFill, string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType = null, LodMaterialLoadParams otherParams = null)
		{
			otherParams = TuneLoadMaterialParamsInternal(name, lod, sourceType, null, materialToFill, otherParams);
			return EnqueueLoadMaterial(otherParams, (callbackArg) =>
			{
                return LoadMaterialAsync(materialToFill,  name,  lod, callbackArg, sourceType, otherParams);
            }, callback) as LodResourceLoadWork<LodResource<Material>>;
		}

		public LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsync(string shaderName, string name, string optionalMeshName, int? lod, Action<LodMeshAndMaterial> callback, ResourceSourceType? meshSourceType = null, ResourceSourceType? materialTextureSourceType = null, LodMeshLoadParams otherMeshParams = null, LodMaterialLoadParams otherMaterialParams = null)
		{
			// The params are tuned only when the queued item runs, inside the public
			// LoadMeshAndMaterialAsync.
			return EnqueueLoadMeshAndMaterial((callbackArg) =>
			{
                return LoadMeshAndMaterialAsync(shaderName, name, optionalMeshName, lod, callbackArg, meshSourceType, materialTextureSourceType, otherMeshParams, otherMaterialParams);
            }, callback) as LodResourceLoadWork<LodMeshAndMaterial>;
		}

		public LodResourceLoadWork<LodResource<GameObject>> EnqueueLoadGameObjectAsync(string name, int? lod, Action<LodResource<GameObject>> callback, ResourceSourceType? sourceType = null, LodGameObjectLoadParams otherParams = null)
		{
			otherParams = TuneLoadGameObjectParamsInternal(name, lod, sourceType, otherParams);
			return EnqueueLoadSimpleResource<GameObject>(otherParams,(callbackArg) =>
			{
                return LoadSimpleResourceAsync<GameObject>(otherParams,  callbackArg);
            }, callback) as LodResourceLoadWork<LodResource<GameObject>>;
		}
		#endregion

		/// <summary>
		/// Only drops queued items that have not started; loads already running carry on.
		/// </summary>
		public void ClearLoadQueue()
		{
			loadQueue.Clear();
		}

		public bool IsProcessingEnqueuedLoads()
		{
			return loadQueue.IsProcessing();
		}


		#region Enqueue

		/// <summary>
		/// The cache check uses the exact name and LOD, so a fallback-LOD cache entry does not
		/// bypass the queue.
		/// </summary>
		private ILoadWorkInternal EnqueueLoadSimpleResource<T>(LodSimpleResourceLoadParams loadParams,
                                                               Func<Action<LodResource<T>>, ILoadWorkInternal> loadFunction,
															   Action<LodResource<T>> callback) where T : UnityEngine.Object
		{
            //The load function already looks up the cache and wraps the resource once
            if (LodResourceCache.HasResource<T>(loadParams.Name, loadParams.Lod))
                return loadFunction(callback);
            return EnqueueLoadResource<T, LodResource<T>>(loadFunction, callback);
		}


		/// <summary>
		/// Decides whether the material can be built entirely from cached textures. If so, it loads
		/// immediately; otherwise it goes through the queue. Finding the relevant texture slots
		/// needs a material instance, so a temporary one is created when none was supplied.
		/// </summary>
		private ILoadWorkInternal EnqueueLoadMaterial(LodMaterialLoadParams loadParams, 
                                                      Func<Action<LodResource<Material>>, ILoadWorkInternal> loadFunction,
													  Action<LodResource<Material>> callback)
        {
            ILoadWorkInternal work = null;
            //Checking if Queue is needed, because we can get everything from cache
            bool everycacheChecked = true;

            // A missing shader completes empty here, matching the behavior of LoadMaterialAsync.
            Material material = loadParams.MaterialToFill;
            if (material == null)
            {
                Shader shader = (loadParams.ShaderName != null) ? Shader.Find(loadParams.ShaderName) : null;
                if (shader == null)
                {
                    work = CreateLoadWork<Material>();
                    work.MarkCompleted();
                    return work;
                }
                material = new Material(shader);
            }

            var matTextureNames = loadParams.MaterialTextureNames ?? Helper.MaterialTextureNames;
            foreach (var matTexName in matTextureNames) //Property name
            {
                string texName = Helper.GetShaderTextureName(matTexName);
                if (material.HasProperty(texName))
                {
                    LodMaterialTextureLoadParams texOtherParams = null;
                    if (loadParams.MaterialTextureNameToParams != null)
                        loadParams.MaterialTextureNameToParams.TryGetValue(matTexName, out texOtherParams);

					string resName = null;
					if (texOtherParams != null)
						resName = texOtherParams.Name;

					if (resName == null)
						resName = Helper.CombineMaterialTextureName(loadParams.Name, matTexName, typeof(Texture));

					// A cache hit requires the exact material LOD; one missing texture is enough
					// to send the material through the queue.
					if (!LodResourceCache.HasResource<Texture>(resName, loadParams.Lod))
                    {
                        everycacheChecked = false;
                        break;
                    }
                }
            }

            // The probe material is destroyed right away; a caller-supplied material is left
            // untouched.
            if (material != loadParams.MaterialToFill)
                Object.Destroy(material);


            if (everycacheChecked)
            {
                work = loadFunction( callback);
            }
            else
            {
                work = EnqueueLoadResource<Material, LodResource<Material>>(loadFunction, callback);
            }

            return work;
		}

		/// <summary>
		/// The comment below refers to the queue: there is no cache shortcut for pairs, so a pair
		/// always waits its turn.
		/// </summary>
		private ILoadWorkInternal EnqueueLoadMeshAndMaterial(Func<Action<LodMeshAndMaterial>, ILoadWorkInternal> loadFunction, 
															 Action<LodMeshAndMaterial> callback)
		{
			//Queue is always needed, because we have to wait for all resources loaded
			return EnqueueLoadResource<MeshAndMaterial, LodMeshAndMaterial>(loadFunction, callback);
		}

		/// <summary>
		/// Creates the outer work the caller receives and queues an item that runs loadFunction.
		/// The queue item's completion is signalled once the result is delivered, or when the work
		/// is canceled, so the queue can move on.
		/// </summary>
		private ILoadWorkInternal EnqueueLoadResource<TResource, TLodResource>(
	        Func<Action<TLodResource>, ILoadWorkInternal> loadFunction,
	        Action<TLodResource> callback) where TResource : class where TLodResource : class
		{
			var work = CreateLoadWork<TResource>();

			bool asyncCallback = false;

			// The queue calls this delegate when the item's turn comes and passes completion,
			// which must be called exactly once to release the item.
			var enqueueWork = loadQueue.EnqueueWork((completion) =>
			{
			    Action<TLodResource> tmpCallback = (resource) =>
			    {
					// On cancel nothing is delivered here; completion then comes from the
					// CallActionCancelable dependency below.
					if (!@work.IsCanceled)
					{
						@work.SetLoadedResource(resource);
						@work.MarkCompleted();

						try
		                {
			                if (callback != null && asyncCallback)
			                    callback(resource);
		                }
		                catch (Exception e)
		                {
	                        Debug.LogError("LodResourceLoader.EnqueueLoadResource: callback crash: " + e.Message + "\n" + e.StackTrace);
	                    }


						//Run on main
						Dispatcher.Add(() => { completion(); });
					}
				};

				// A synchronously completed inner load is delivered immediately, because inner
				// loads do not call back for synchronous completion.
				var workLoadFunction = loadFunction(tmpCallback);
				if (workLoadFunction.IsCompleted)
				{
					tmpCallback((workLoadFunction as LodResourceLoadWork<TLodResource>).LoadedResource);
				}
				else
				{
					@work.AddDependency(workLoadFunction);

					//Without this dependency a canceled work would never complete its queue item
					@work.AddDependency(new CallActionCancelable (()=> { completion(); }));
				}
			});

			// If the queue ran the item inside EnqueueWork, the result is already in the work and
			// the callback stays suppressed; later runs call back.
			asyncCallback = true;
			@work.AddDependency(enqueueWork);

			return @work;
		}
		#endregion //Enqueue

		#endregion

		#region Load Done

		#region Simple Resource Helpers

		/// <summary>
		/// Picks the concrete wrapper by the asset's runtime type. Any type other than Mesh,
		/// Texture or GameObject yields null, which loaders treat as a failed load.
		/// </summary>
		private LodSimpleResource<T> CreateSimpleResourceInternal<T>(T asset, string name, int? lod, ResourceSourceType sourceType) where T : UnityEngine.Object
		{
			if (asset is Mesh)
				return new LodMesh(asset as Mesh, name, lod, sourceType) as LodSimpleResource<T>;

			if (asset is Texture)
				return new LodTexture(asset as Texture, name, lod, sourceType) as LodSimpleResource<T>;

			if (asset is GameObject)
				return new LodGameObject(asset as GameObject, name, lod, sourceType) as LodSimpleResource<T>;

			return null;
		}
		#endregion


		#region Source Types

		/// <summary>
		/// Loads through UnityResourcesLoader, using CustomFullName as the path verbatim or a path
		/// built from the name combined with the LOD. The callback is called for both success and
		/// failure unless the work was canceled.
		/// </summary>
		private ILoadWorkInternal LoadAssetAsUnityResourceAsync<T>(
			LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			var work = CreateLoadWork<T>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;

			var path = loadParams.CustomFullName;
			if (path == null)
			{
				name = Helper.CombineNameWithLOD(name, lod, typeof(T));
				path = Helper.GetUnityResourcePath(name, typeof(T));
			}
			UnityResourcesLoader.LoadAsync(path, (unityObject) =>
			{
				// An object of the wrong type is unloaded immediately and the load counts as
				// failed.
				T asset = unityObject as T;
				if (asset == null)
				{
					if (unityObject != null) //Wrong type
						UnityResourcesLoader.Unload(unityObject);
				}

				// The wrapper keeps the plain name, without the LOD suffix, so cache keys stay
				// name plus LOD.
				var lodResource = (asset != null) ? CreateSimpleResourceInternal(asset, loadParams.Name, lod, ResourceSourceType.UnityResource) : null;
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(lodResource);
					work.MarkCompleted();

					if (callback != null)
						callback(lodResource);
				}
			});

			return work;
		}

		/// <summary>
		/// The asset is looked up inside the bundle by the bundle's file name without extension.
		/// </summary>
		private ILoadWorkInternal LoadAssetAsStreamingAssetsAssetBundleAsync<T>(
			LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			var work = CreateLoadWork<T>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;


			var path = loadParams.CustomFullName;
			if (path == null)
			{
				name = Helper.CombineNameWithLOD(name, lod, typeof(T));
				path = Helper.GetAssetBundleStreamingAssetsPath(name, typeof(T));
			}

			var shortName = Path.GetFileNameWithoutExtension(path);
			AssetBundleLoader.LoadAsset<T>(path, shortName, (asset) =>
			{
				var lodResource = (asset != null) ? CreateSimpleResourceInternal(asset, loadParams.Name, lod, ResourceSourceType.StreamingAssetsAssetBundle) : null;
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(lodResource);
					work.MarkCompleted();

					if (callback != null)
						callback(lodResource);
				}
			});

			return work;
		}

		/// <summary>
		/// Loads a bundle from the download folder, fetching it from the server first only when the
		/// local file does not exist. An existing file is used without any freshness check.
		/// </summary>
		private ILoadWorkInternal LoadAssetAsDownlodableAssetBundleAsync<T>(LodSimpleResourceLoadParams loadParams,
			Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			var work = CreateLoadWork<T>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;


			// The LOD is always appended to the name here, even when CustomFullName supplies the
			// server URI, because the download path is derived from this name.
			name = Helper.CombineNameWithLOD(name, lod, typeof(T));

			var serverUri = loadParams.CustomFullName;
			if (serverUri == null)
			{
				serverUri = Helper.GetAssetBundleServerUri(name, null, typeof(T));
			}
			// The name of the asset inside the bundle comes from the local download file name, not
			// from the URI.
			var downloadPath = Helper.GetAssetBundleDownloadPath(name, typeof(T));
			var shortName = Path.GetFileNameWithoutExtension(downloadPath);

			Action loadLocal = () =>
			{
				AssetBundleLoader.LoadAsset<T>(downloadPath, shortName, (asset) =>
				{
					LodSimpleResource<T> lodResource = (asset != null) ? CreateSimpleResourceInternal(asset, loadParams.Name, lod, ResourceSourceType.DownloadableAssetBundle) : null;
					if (!work.IsCanceled)
					{
						work.SetLoadedResource(lodResource);
						work.MarkCompleted();

						if (callback != null)
							callback(lodResource);
					}
				});
			};

			// A failed download completes the work with no resource and posts a null callback to
			// the Dispatcher.
			if (File.Exists(downloadPath))
			{
				loadLocal();
			}
			else DownloadFile.EnqueueLoadWithCheck(new Uri(serverUri), downloadPath, (status) =>
			{
				if (status == DownloadFile.DownloadStatus.Loaded ||
				    status == DownloadFile.DownloadStatus.NotModified)
				{
					loadLocal();
				}
				else
				{
					if (!work.IsCanceled)
					{
						work.MarkCompleted();

						if (callback != null)
						{
							Dispatcher.Add(() => { callback(null); });
						}
					}
				}
			});

			return work;
		}

		/// <summary>
		/// Loads from a local bundle file. A custom path has its extension dropped, the LOD
		/// appended and .unity3d added. A missing file completes at once with no callback.
		/// </summary>
		private ILoadWorkInternal LoadAssetAsLocalAssetBundleAsync<T>(
			LodSimpleResourceLoadParams loadParams, Action<LodSimpleResource<T>> callback) where T : UnityEngine.Object
		{
			var work = CreateLoadWork<T>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;


			var path = loadParams.CustomFullName;
			if (path == null)
			{
				name = Helper.CombineNameWithLOD(name, lod, typeof(T));
				path = Helper.GetAssetBundleLocalPath(name, typeof(T));
			}
			else
			{
				// ChangeExtension with null removes the extension, so the LOD suffix goes before
				// it rather than after.
				path = Path.ChangeExtension(path, null);
				path = Helper.CombineNameWithLOD(path, lod, typeof(T));
			}

			// Taken before .unity3d is appended, so it is the bundle name as the asset name inside
			// the bundle.
			var shortName = Path.GetFileNameWithoutExtension(path);

			if (!path.EndsWith(".unity3d"))
				path += ".unity3d";

			// A missing file counts as not found, which lets the source and LOD walks move on
			// synchronously.
			if (!File.Exists(path))
			{
				work.MarkCompleted();
				return work;
			}

			AssetBundleLoader.LoadAsset<T>(path, shortName, (asset) =>
			{
				LodSimpleResource<T> lodResource = (asset != null) ? CreateSimpleResourceInternal(asset, loadParams.Name, lod, ResourceSourceType.LocalAssetBundle) : null;
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(lodResource);
					work.MarkCompleted();

					if (callback != null)
						callback(lodResource);
				}
			});

			return work;
		}

		/// <summary>
		/// Loads a texture file from StreamingAssets through TextureManager. A LOD is required
		/// because it sets the requested texture size, so a null LOD completes empty.
		/// </summary>
		private ILoadWorkInternal LoadTextureAsStreamingAssetsFileAsync(LodTextureLoadParams loadParams, Action<LodTexture> callback)
		{
			var work = CreateLoadWork<Texture>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;

			if (lod == null)
			{
				work.MarkCompleted();
				return work;
			}

			var path = loadParams.CustomFullName;
			// A custom name is only joined to the StreamingAssets root, with no LOD or format
			// added.
			if (path != null) //Really custom, without modifications
			{
				path = Path.Combine(Application.streamingAssetsPath, path); //Not Helper or TextureManager
			}
			else
			{
				path = Helper.GetFileStreamingAssetsPath(name, loadParams.TextureFormat, typeof (Texture));

			}

			// Existence is checked through TextureManager rather than File, matching how
			// StreamingAssets is read on the platform.
			if (!TextureManager.Instance.FileExists(path))
			{
				work.MarkCompleted();
				return work;
			}

			LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.StreamingAssetsFile, (texRes) =>
			{
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(texRes);
					work.MarkCompleted();

					if (callback != null)
						callback(texRes);
				}
			});

			return work;
		}

		/// <summary>
		/// Like the downloadable bundle path: the file is fetched only when the download path is
		/// missing, then decoded through LoadTextureInternal. The Helper-derived local path is used
		/// even when CustomFullName overrides the URI.
		/// </summary>
		private ILoadWorkInternal LoadTextureAsDownloadableFileAsync(LodTextureLoadParams loadParams, Action<LodTexture> callback)
		{
			var work = CreateLoadWork<Texture>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;

			if (lod == null)
			{
				work.MarkCompleted();
				return work;
			}

			var serverUri = loadParams.CustomFullName;
			if (serverUri == null)
			{
				serverUri = Helper.GetFileServerUri(name, loadParams.TextureFormat, null, typeof(Texture));
			}

			// Format and name determine the local file; the LOD does not appear in the path, only
			// in the requested size.
			var path = Helper.GetFileDownloadPath(name, loadParams.TextureFormat, typeof(Texture));

			Action<LodTexture> tmpCallback = (texRes) =>
			{
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(texRes);
					work.MarkCompleted();

					if (callback != null)
						callback(texRes);
				}
			};

			if (File.Exists(path))
			{
				LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.DownloadableFile, tmpCallback);
			}
			else DownloadFile.EnqueueLoadWithCheck(new Uri(serverUri), path, (status) =>
			{
				if (status == DownloadFile.DownloadStatus.Loaded ||
				    status == DownloadFile.DownloadStatus.NotModified)
				{
					LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.DownloadableFile, tmpCallback);
				}
				else
				{
					if (!work.IsCanceled)
					{
						work.MarkCompleted();

						if (callback != null)
						{
							Dispatcher.Add(() => { callback(null); });
						}
					}
				}
			});

			return work;
		}

		/// <summary>
		/// Loads an existing local texture file. A null LOD or a missing file completes empty,
		/// without a callback.
		/// </summary>
		private ILoadWorkInternal LoadTextureAsLocalFileAsync(LodTextureLoadParams loadParams, Action<LodTexture> callback)
		{
			var work = CreateLoadWork<Texture>();

			var name = loadParams.Name;
			var lod = loadParams.Lod;

			if (lod == null)
			{
				work.MarkCompleted();
				return work;
			}

			var path = loadParams.CustomFullName;
			if (path == null)
			{
				path = Helper.GetFileLocalPath(name, loadParams.TextureFormat, typeof(Texture));
			}

			if (!File.Exists(path))
			{
				work.MarkCompleted();
				return work;
			}

			LoadTextureInternal(path, loadParams.Name, lod.Value, ResourceSourceType.LocalFile, (texRes) =>
			{
				if (!work.IsCanceled)
				{
					work.SetLoadedResource(texRes);
					work.MarkCompleted();

					if (callback != null)
						callback(texRes);
				}
			});

			return work;
		}

		/// <summary>
		/// Asks TextureManager for the texture at a size derived from the LOD and posts the result
		/// to the Dispatcher, so the callback always runs later and never synchronously.
		/// </summary>
		private void LoadTextureInternal(string path, string name, int lod, ResourceSourceType sourceType, Action<LodTexture> callback)
		{
			//Extension
			string extension = Path.GetExtension(path); //Last to delete, last to add
			// The extension is removed from the end of the path; TextureManager is addressed
			// without it.
			string pathWithoutExt = path.Substring(0, path.Length - extension.Length);

			if (sourceType == ResourceSourceType.DownloadableFile ||
			    sourceType == ResourceSourceType.LocalFile)
			{
				// Downloaded and local files are plain filesystem paths, so a file scheme is
				// added; StreamingAssets paths are used as they are.
				pathWithoutExt = Utils.AddFileScheme(pathWithoutExt);
			}

			int desiredSize = Helper.LODToDesiredSize(lod);

			Action<Texture> clb = (texture) =>
			{
				// A texture loaded here becomes a LodTexture with TextureManager bookkeeping,
				// which adds a TextureManager reference that its Dispose releases.
				var lodRes = (texture != null) ? new LodTexture(texture, name, lod, sourceType, pathWithoutExt, desiredSize) : null;
				if (callback != null)
				{
					Dispatcher.Add(() => { callback(lodRes); });
				}
			};

			TextureManager.Instance.GetTexture(pathWithoutExt, desiredSize, clb);
		}
		#endregion


		#region Load Work
		/// <summary>
		/// MeshAndMaterial results are LodMeshAndMaterial rather than LodResource, so that pair
		/// gets its own work type. The casts elsewhere depend on this mapping.
		/// </summary>
		private ILoadWorkInternal CreateLoadWork<T>() where T : class
		{
            if (typeof(T) == typeof(MeshAndMaterial))
                return new LodResourceLoadWork<LodMeshAndMaterial>();

			return new LodResourceLoadWork<LodResource<T>>();
		}
		#endregion


		#region Lod MonoBehaviour Resource


		/// <summary>
		/// Base wrapper for assets from one source; disposing it releases the asset through the
		/// matching unloader, once only.
		/// </summary>
		private class LodSimpleResource<T> : LodResource<T> where T : UnityEngine.Object
		{
			private bool isDisposed = false;
			protected ResourceSourceType sourceType;

			public LodSimpleResource(T asset, string name, int? lod, ResourceSourceType sourceTypeArg) : base(asset, name, lod)
			{
				sourceType = sourceTypeArg;
			}

			protected override void Dispose(bool disposing)
			{
				if (isDisposed)
					return;

				// Unload any of our unmanaged resources here
				var tmpAsset = Asset;
				// Unloads run on the Dispatcher; file-based textures are released by LodTexture
				// instead.
				if (sourceType == ResourceSourceType.UnityResource)
				{
					Dispatcher.Add(() => { UnityResourcesLoader.Unload(tmpAsset); });
				}
				else if (sourceType == ResourceSourceType.StreamingAssetsAssetBundle ||
				         sourceType == ResourceSourceType.LocalAssetBundle ||
				         sourceType == ResourceSourceType.DownloadableAssetBundle
				)
				{
					Dispatcher.Add(() => { AssetBundleLoader.UnloadAsset<T>(tmpAsset); });
				}

				base.Dispose(disposing);
				isDisposed = true;
			}
		}

		private class LodMesh : LodSimpleResource<Mesh>
		{
            public LodMesh(Mesh mesh, string name, int? lod, ResourceSourceType sourceTypeArg) :
				base(mesh, name, lod, sourceTypeArg)
			{
			}
		}

		/// <summary>
		/// Adds TextureManager reference tracking for textures loaded from files; bundle and
		/// resource textures use the shorter constructor and skip it.
		/// </summary>
		private class LodTexture : LodSimpleResource<Texture>
		{
			private bool isDisposed = false;

			string nameForTextureManager;
			int desiredSize;

			public LodTexture(Texture texture, string name, int? lod, ResourceSourceType sourceTypeArg) :
				base(texture, name, lod, sourceTypeArg)
			{
			}

			public LodTexture(Texture texture, string name, int? lod, ResourceSourceType sourceTypeArg, string nameForTextureManagerArg, int desiredSizeArg) :
				base (texture, name, lod, sourceTypeArg)
			{
				nameForTextureManager = nameForTextureManagerArg;
				desiredSize = desiredSizeArg;

				// Each LodTexture built this way holds one TextureManager reference, which is
				// released in Dispose.
				TextureManager.Instance.AddRef(nameForTextureManagerArg, desiredSizeArg, texture);
			}

			/// <summary>
			/// Releases the TextureManager reference and then lets the base class unload by source
			/// type; for file sources the base unloads nothing.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (isDisposed)
					return;

				// Unload any of our unmanaged resources here
				if (nameForTextureManager != null)
				{
					Dispatcher.Add((() => { TextureManager.Instance.RemoveRef(nameForTextureManager, desiredSize); }));
				}

				base.Dispose(disposing);
				isDisposed = true;
			}
		}

		private class LodGameObject : LodSimpleResource<GameObject>
		{
            public LodGameObject(GameObject go, string name, int? lod, ResourceSourceType sourceTypeArg) :
				base(go, name, lod, sourceTypeArg)
			{
			}
		}


		/// <summary>
		/// A resource that owns child resources, such as a material owning its textures.
		/// </summary>
		private class LodComplexResource<T> : LodResource<T> where T : class
		{
			private bool isDisposed = false;
			private IEnumerable<IDisposable> children;


            public LodComplexResource(T asset, string name, int? lod, IEnumerable<IDisposable> childrenArg) : base(asset, name, lod)
            {
				children = childrenArg;
            }

            protected override void Dispose(bool disposing)
            {
                if (isDisposed) return;

                // Children are released only on an explicit Dispose; they are skipped when
                // disposing is false.
                if (disposing && children != null)
                {
                    foreach (var child in children)
					{
						if (child != null) // Could have been destroyed straight away by MonoBehaviour if it was not in the loader itself
							child.Dispose();
					}
                }

                base.Dispose(disposing);
                isDisposed = true;
            }
		}
        
		/// <summary>
		/// Destroys the material on the Dispatcher when disposed, unless it was supplied by the
		/// caller through MaterialToFill.
		/// </summary>
		private class LodMaterial : LodComplexResource<Material>
		{
			private bool isDisposed = false;
            private bool _doNotDestroyMaterial;

            public LodMaterial(Material material, string name, int? lod, IEnumerable<IDisposable> childrenArg, bool doNotDestroyMaterial = false) : base(material, name, lod, childrenArg)
            {
                _doNotDestroyMaterial = doNotDestroyMaterial;
            }

			protected override void Dispose(bool disposing)
            {
                if (isDisposed)
					return;

                // Unload any of our unmanaged resources here
                var tmpAsset = Asset;
                if (!_doNotDestroyMaterial)
                    Dispatcher.Add(() => { UnityEngine.Object.Destroy(tmpAsset); });

                base.Dispose(disposing);
                isDisposed = true;
            }
		}

		/// <summary>
		/// A caller-facing handle that shares the original's asset and name but can carry a
		/// different LOD. It holds one cache reference for as long as it lives.
		/// </summary>
		private class RefCountedLodResource<T> : LodResource<T> where T : class
		{
			private bool isDisposed = false;
			public LodResource<T> Original { get; private set; }

			public RefCountedLodResource(LodResource<T> original):this(original, original.Lod)
			{
			}

			/// <summary>
			/// The count is raised on the original, so every wrapper, whatever its LOD, keeps the
			/// same underlying resource alive.
			/// </summary>
			public RefCountedLodResource(LodResource<T> original, int? customLod) : base(original.Asset, original.Name, customLod)
			{
				Original = original;
				LodResourceCache.IncrementRefCount(original);
			}

			protected override void Dispose (bool disposing)
			{
				if (isDisposed)
					return;

				var tmpOriginal = Original;
				// On the Dispatcher, drops this handle's reference, and disposes the original once
				// the cache no longer lists it.
				Dispatcher.Add (() =>
				{
					LodResourceCache.DecrementRefCount(tmpOriginal);

					if (!LodResourceCache.HasResource<T>(tmpOriginal.Name, tmpOriginal.Lod)) //No references left in the cache
					{
						tmpOriginal.Dispose();
						Original = null;
					}
				});

				base.Dispose (disposing);
				isDisposed = true;
			}
		}

		//----------------------------------------------


		private class CallActionCancelable : ICancelable
		{
			public bool IsCanceled { get; private set; }

			private Action _action;

			public CallActionCancelable(Action action)
			{
				_action = action;
			}

			/// <summary>
			/// Runs the action on the first Cancel only and then drops it, so queue completion
			/// cannot be signalled twice from here.
			/// </summary>
			public void Cancel()
			{
				if (IsCanceled)
					return;
				IsCanceled = true;

				_action();
				_action = null;
			}
		}

		#endregion


		#endregion

		#endregion

		/// <summary>
		/// Internal contract for load works: result storage, completion flag and dependencies. The
		/// public LodResourceLoadWork types are cast from it.
		/// </summary>
		internal interface ILoadWorkInternal : ICancelable
		{
			void SetLoadedResource(object lodResource);

			bool IsCompleted { get; }
			void MarkCompleted();

			void AddDependency(ICancelable cancelable);
		}
	}
}
