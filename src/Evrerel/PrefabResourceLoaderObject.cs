/*
 * Loads a prefab for the current LOD level and instantiates it as a child of this object with zero
 * local position, identity rotation and unit scale, then reports the level through
 * LoadingComplete. LoadTargetLOD cancels any pending work, then either reuses a cached level-0
 * prefab or queues an asynchronous load whose callback is LoadCompletion. UnloadResources during a
 * load only sets cancelLoading, and LoadCompletion then tears the instance down instead of
 * replacing it, clearing both the flag and IsLoading.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// Загрузчик GameObject с поддержкой LOD.
    /// </summary>
    public sealed class PrefabResourceLoaderObject : BaseResourceLoaderObject
    {
        public ResourceSourceType sourceType;
        public string sourcePath;

        private LodResource<GameObject> lodObject;
        private bool cancelLoading;

        public GameObject lodGameObject;

        private ICancelable _loadWork;
        /// <summary>
        /// Only level 0 is ever stored here, and only when CacheZeroLodIsEnabled; ClearLodCache
        /// empties it.
        /// </summary>
        private Dictionary<int, LodResource<GameObject>> _lodCache = new Dictionary<int, LodResource<GameObject>>();

        // Важно! Методы, присланные через event'ы должны быть одинаковы, как для PhotoTexture, так и для PhotoGameObject.
        // Например: LoadCompletion для GameObject должен быть фактически таким же, как и для Texture.
        protected override void LoadTargetLOD()
        {
            // Cancelling the earlier request keeps a stale LOD from arriving after a newer one has
            // been asked for.
            if (_loadWork != null)
            {
                _loadWork.Cancel();
                _loadWork = null;
            }
            var key = this.Lod;
            if (key != null && _lodCache.ContainsKey(key.Value))
            {
                var prefab = _lodCache[key.Value];
                this.LoadCompletion(prefab);
            }
            else
            {
                var workCompletion = LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(
                    sourcePath, key, this.LoadCompletion, sourceType, null);

                // When the queued work is already completed, its result is applied here at once
                // and no cancel handle is kept.
                if (workCompletion.IsCompleted)
                    this.LoadCompletion(workCompletion.LoadedResource);
                else
                    _loadWork = workCompletion;
            }
        }

        // Важно! Методы, присланные через event'ы должны быть одинаковы, как для PhotoTexture, так и для PhotoGameObject.
        // Например: LoadCompletion для GameObject должен быть фактически таким же, как и для Texture.
        private void LoadCompletion(LodResource<GameObject> prefab)
        {
            // The bare this check uses Unity's destroyed-object test, so a component destroyed
            // mid-load ignores the result.
            if (this && prefab != null && cancelLoading == false)
            {
                lodObject = prefab;
                // Destroying the previous clone first keeps at most one instantiated child per
                // loader.
                if (lodGameObject != null)
                    Destroy(lodGameObject);
                lodGameObject = GameObject.Instantiate(lodObject.Asset);
                lodGameObject.transform.SetParent(transform);
                lodGameObject.transform.localPosition = Vector3.zero;
                lodGameObject.transform.localRotation = Quaternion.identity;
                lodGameObject.transform.localScale = Vector3.one;

                if (LoadingComplete != null)
                    LoadingComplete(this.targetLOD);

                // Caching only a level-0 result lets later requests for LOD 0 skip the loader
                // entirely.
                if (this.CacheZeroLodIsEnabled && Equals(prefab.Lod, 0))
                    _lodCache[0] = prefab;
            }
            else
            {
                // A null result, destroyed component or pending cancel resets targetLOD to -1; the
                // existing instance is destroyed only in the cancel case.
                this.targetLOD = -1;
                if (cancelLoading)
                {
                    if (lodGameObject != null)
                        Destroy(lodGameObject);
                    lodGameObject = null;
                    lodObject = null;
                }
            }
            if (cancelLoading)
                cancelLoading = false;

            IsLoading = false;
        }

        public override void UnloadResources()
        {
            if (IsLoading)
            {
                // Destruction is deferred while loading, because the callback would otherwise
                // instantiate a new clone after the unload.
                cancelLoading = true;
            }
            else
            {
                Destroy(lodGameObject);
                lodGameObject = null;
                lodObject = null;
            }

            base.UnloadResources();
        }

        public override bool IsReady
        {
            get { return lodObject != null && lodGameObject != null; }
        }

        protected override void ClearLodCache()
        {
            base.ClearLodCache();
            _lodCache.Clear();
        }
    }
}
