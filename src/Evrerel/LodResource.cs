/*
 * Holds a loaded asset with its name and optional level of detail. Disposing, explicitly or from
 * the finalizer, drops the asset reference once and marks the object disposed, and subclasses can
 * override Dispose(bool) to release more.
 */
using System;

using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// Result of level of detail resource scaling load.
    /// </summary>
    public abstract class LodResource<T> : IDisposable where T : class
    {
        public LodResource(T asset, string name, int? lod)
        {
            this.Asset = asset;
            this.Name = name;
            this.Lod = lod;
        }

        public T Asset { get; private set; }
        public string Name { get; private set; }
        public int? Lod { get; private set; }
        
        private bool isDisposed;

        ~LodResource()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the reference is cleared once.
            if (isDisposed)
                return;

            // Only the reference is dropped; the asset object itself is left untouched.
            Asset = null;
            isDisposed = true;
        }
    }
}
