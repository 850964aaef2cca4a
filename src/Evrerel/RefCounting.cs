/*
 * Keeps a per-object reference count in a dictionary, adding an entry on the first increment and
 * removing it when the count drops back to zero; null input returns int.MinValue instead of a
 * count.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel
{
    public class RefCounting<TObject> where TObject : class
    {
        private readonly Dictionary<TObject, ObjRefCount<TObject>> _objToObjRefCount 
            = new Dictionary<TObject, ObjRefCount<TObject>>();

        public RefCounting()
        {
        }

        public int IncrementRefCount(TObject obj)
        {
            if (obj == null)
                return int.MinValue;

            ObjRefCount<TObject> objRefCount;
            // A missing key yields the struct default, Obj null and RefCount 0, so the first
            // increment returns 1.
            _objToObjRefCount.TryGetValue(obj, out objRefCount); // if no key than out will be default (null, 0)
            if (objRefCount.Obj == null)
                objRefCount.Obj = obj;

            ++objRefCount.RefCount;
            // ObjRefCount is a struct, so the changed copy must be written back or the count would
            // be lost.
            _objToObjRefCount[obj] = objRefCount;
            return objRefCount.RefCount;
        }

        public int DecrementRefCount(TObject obj)
        {
            if (obj == null)
                return int.MinValue;

            ObjRefCount<TObject> objRefCount;
            // Decrementing an object that has no entry logs an error and returns 0 without adding
            // one.
            if (!_objToObjRefCount.TryGetValue(obj, out objRefCount))
            {
                // Обычно в этом случае у вызывающего метода присутствует проблема,
                // поэтому помечаем это как: 
                Debug.LogError("RefCounting.DecrementRefCount: ref count is already 0 for " + obj);
                return 0;
            }

            --objRefCount.RefCount;
            // Example: a count of 1 becomes 0 and the key is removed; a count of 3 becomes 2 and
            // the copy is stored back.
            if (objRefCount.RefCount == 0)
                _objToObjRefCount.Remove(obj);
            else if (objRefCount.RefCount > 0)
                _objToObjRefCount[obj] = objRefCount;
            
            return objRefCount.RefCount;
        }

        struct ObjRefCount<TObject2>
        {
            public TObject2 Obj { get; set; }
            public int RefCount { get; set; }
        }
    }
}
