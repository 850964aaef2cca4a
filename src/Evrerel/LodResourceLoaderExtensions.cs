/*
 * Adds convenience overloads to LodResourceLoader for loading meshes, textures, materials and game
 * objects. The WithParams methods call the loader's enqueue methods with null name and LOD, and
 * forward sourceType and the parameter objects unchanged. The overloads ending in makePersistent
 * wrap each loader call in a lambda, so LoadAndMakePersistent can pass its own callback in place
 * of the caller's. When persistence is requested, the loaded resource is added to
 * LodResourceCache's persistent set before the caller's callback runs. Work that is already
 * complete when the call returns is added directly.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
    public static class LodResourceLoaderExtensions
    {
        public static LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsyncWithParams(this LodResourceLoader loader, ResourceSourceType? sourceType, LodMeshLoadParams otherParams, Action<LodResource<Mesh>> callback)
        {
            // Name and lod go to the loader as null; sourceType and otherParams are passed through
            // as given.
            return loader.EnqueueLoadMeshAsync(null, null, callback, sourceType, otherParams);
        }

        public static LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsyncWithParams(this LodResourceLoader loader, ResourceSourceType? sourceType, LodTextureLoadParams otherParams, Action<LodResource<Texture>> callback)
        {
            return loader.EnqueueLoadTextureAsync(null, null, callback, sourceType, otherParams);
        }

        public static LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsyncWithParams(this LodResourceLoader loader,
            string shaderName, // Shader
            ResourceSourceType? sourceType, // LodResourceLoadParams
            LodMeshLoadParams otherMeshParams,
            LodMaterialLoadParams otherMaterialParams,
            Action<LodMeshAndMaterial> callback)
        {
            // The one sourceType is supplied for two arguments of the loader call, and three
            // arguments are null; shaderName, callback and both parameter objects are forwarded
            // unchanged.
            return loader.EnqueueLoadMeshAndMaterialAsync(shaderName, null, null, null, callback, sourceType, sourceType, otherMeshParams,
                otherMaterialParams);
        }

        /// <summary>
        /// loadFunction receives the callback to use and starts the load. With makePersistent
        /// false, the caller's callback goes through untouched, even when it is null, and nothing
        /// is cached here. With it true, a wrapper registers the resource as persistent first and
        /// then forwards it, so the caller only sees resources that are already cached.
        /// </summary>
        private static LodResourceLoadWork<LodResource<T>> LoadAndMakePersistent<T>(Func<Action<LodResource<T>>, LodResourceLoadWork<LodResource<T>>> loadFunction, Action<LodResource<T>> callback, bool makePersistent) where T : class
        {
            var work = loadFunction.Invoke(!makePersistent
                ? callback
                : resource =>{ LodResourceCache.AddPersistentResource(resource);
                    // The null-conditional call lets a caller ask for persistence without
                    // supplying any callback.
                    callback?.Invoke(resource);});

            // Covers work that reports completion by the time loadFunction returns; its
            // LoadedResource is registered here directly.
            if (makePersistent && work.IsCompleted) LodResourceCache.AddPersistentResource(work.LoadedResource);

            return work;
        }

        public static LodResourceLoadWork<LodResource<Mesh>> LoadMeshAsync(this LodResourceLoader loader, string name, int? lod,
            Action<LodResource<Mesh>> callback, ResourceSourceType? sourceType, LodMeshLoadParams otherParams, bool makePersistent)
        {
            // The inner call has five arguments and no makePersistent flag, so it cannot bind to
            // this seven-parameter extension and does not recurse into it; it binds to the
            // loader's own LoadMeshAsync.
            return LoadAndMakePersistent(c => loader.LoadMeshAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<Texture>> LoadTextureAsync(this LodResourceLoader loader, string name, int? lod,
            Action<LodResource<Texture>> callback, ResourceSourceType? sourceType, LodTextureLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.LoadTextureAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        /// <summary>
        /// Material overload that identifies the shader by name; the overload below takes an
        /// existing Material to fill instead.
        /// </summary>
        public static LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(this LodResourceLoader loader, string shaderName,
            string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType, LodMaterialLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.LoadMaterialAsync(shaderName, name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<Material>>
            LoadMaterialAsync(this LodResourceLoader loader, Material materialToFill, string name, int? lod,
                Action<LodResource<Material>> callback, ResourceSourceType? sourceType, LodMaterialLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.LoadMaterialAsync(materialToFill, name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<GameObject>> LoadGameObjectAsync(this LodResourceLoader loader,
            string name, int? lod, Action<LodResource<GameObject>> callback, ResourceSourceType? sourceType, LodGameObjectLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.LoadGameObjectAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        /// <summary>
        /// The Enqueue variants follow the same wrapping pattern as the Load variants above,
        /// differing only in which loader method the lambda calls.
        /// </summary>
        public static LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsync(this LodResourceLoader loader,
            string name, int? lod, Action<LodResource<Mesh>> callback, ResourceSourceType? sourceType, LodMeshLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.EnqueueLoadMeshAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsync(this LodResourceLoader loader, string name, int? lod,
            Action<LodResource<Texture>> callback, ResourceSourceType? sourceType, LodTextureLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.EnqueueLoadTextureAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(this LodResourceLoader loader, string shaderName,
            string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType, LodMaterialLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.EnqueueLoadMaterialAsync(shaderName, name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        public static LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(this LodResourceLoader loader,
            Material materialToFill, string name, int? lod, Action<LodResource<Material>> callback, ResourceSourceType? sourceType, LodMaterialLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.EnqueueLoadMaterialAsync(materialToFill, name, lod, c, sourceType, otherParams), callback, makePersistent);
        }

        /// <summary>
        /// As with every overload here, c is the callback chosen by LoadAndMakePersistent, which
        /// may be the wrapper rather than the caller's callback.
        /// </summary>
        public static LodResourceLoadWork<LodResource<GameObject>> EnqueueLoadGameObjectAsync(this LodResourceLoader loader,
            string name, int? lod, Action<LodResource<GameObject>> callback, ResourceSourceType? sourceType, LodGameObjectLoadParams otherParams, bool makePersistent)
        {
            return LoadAndMakePersistent(c => loader.EnqueueLoadGameObjectAsync(name, lod, c, sourceType, otherParams), callback, makePersistent);
        }
    }
}
