/*
 * Base Unity component that tracks which level of detail should be loaded and leaves the actual
 * loading to subclasses through LoadTargetLOD. LoadResources asks NeededLOD for the wanted level,
 * or uses 0 if none is set, and starts a load only when that level differs from targetLOD. Update
 * calls LoadResources every frame while isAutoLoad is set. UnloadResources resets targetLOD so the
 * next call loads again. IsLoading is set true when a load starts, and in this class only Start
 * sets it back to false.
 */
using UnityEngine;
using System;


namespace Evrerel
{
    public class BaseResourceLoaderObject : MonoBehaviour
    {
        public bool isAutoLoad;
        public Action<int> LoadingComplete;
        public Func<int> NeededLOD;
        [SerializeField]
        private bool _cacheZeroLodIsEnabled = false;

        /// <summary>
        /// Starts at -1 so the first LoadResources call differs from any level from 0 up and
        /// triggers a load. For example, with NeededLOD unset the level is 0.
        /// </summary>
        protected int targetLOD = -1;
        public bool IsLoading { get; protected set; }

        protected void Start()
        {
            IsLoading = false;
        }

        protected void Update()
        {
            if (isAutoLoad)
            {
                LoadResources();
            }
        }

        public void LoadResources()
        {
            int newLOD = 0;

            if (NeededLOD != null)
            {
                newLOD = NeededLOD();
            }

            // If the level matches the last one requested, nothing is reloaded, so per-frame
            // auto-load calls do no work after the first load.
            if (newLOD != targetLOD)
            {
                IsLoading = true;
                targetLOD = newLOD;
                LoadTargetLOD();
            }
        }

        /// <summary>
        /// Null when no NeededLOD provider is set, so subclasses can tell the default level 0 apart
        /// from a level that was actually asked for.
        /// </summary>
        protected int? Lod 
        {
            get 
            {
                if (NeededLOD == null)
                    return null;

                return targetLOD;
            }
        }

        protected virtual void LoadTargetLOD()
        {
        }

        public virtual void UnloadResources()
        {
            targetLOD = -1;
        }

        public virtual bool IsReady
        {
            get { return true; }
        }

        public bool CacheZeroLodIsEnabled
        {
            get { return _cacheZeroLodIsEnabled; } 

            set 
            {
                _cacheZeroLodIsEnabled = value;
                // Turning the cache off drops anything a subclass cached, through ClearLodCache.
                // Turning it on does nothing extra.
                if (!_cacheZeroLodIsEnabled) 
                {
                    ClearLodCache ();
                }
            }
        }

        protected virtual void ClearLodCache()
        {
           
        }

    }
}
