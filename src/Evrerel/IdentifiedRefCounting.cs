using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// This is the core of the caching/loading back task system. It's a data structure that keeps reference counting of an object (an asset , texture, sound, etc) that's
	/// identified with an ID (some key like file path/resource name/etc.)
	/// When a BackgroundTask is created, it checks to see if an object for the same ID is already cached (ref count > 0). If yes, it just increments the count for the object
	/// (the cached object is given to the background task OnGetObj callback). when the BackgroundTask is cancelled, that count is decremented (and bg task's OnReleaseObj is called)
	/// </summary>
	public class IdentifiedRefCounting<Tid, TObject> where TObject : class
	{
		private struct ObjRefCount<TObject2> where TObject2 : class
		{
			public TObject2 Obj
			{
				get;
				set;
			}

			public int RefCount
			{
				get;
				set;
			}
		}

		private readonly Dictionary<Tid, ObjRefCount<TObject>> idToObjRefCount; // for getting obj/ref count from id
		private readonly Dictionary<TObject, Tid> objToTid; // for getting id from an object

		public IdentifiedRefCounting()
		{
			idToObjRefCount = new Dictionary<Tid, ObjRefCount<TObject>>();
			objToTid = new Dictionary<TObject, Tid>();
		}

		public TObject GetCachedObj(Tid id)
		{
			// The default id counts as no id, so nothing can be cached under it.
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid)))
				return null;
			
			ObjRefCount<TObject> objRefCount;
			// A missing id leaves a default entry with a null Obj and a count of 0, so null is
			// returned.
			idToObjRefCount.TryGetValue(id, out objRefCount);
			return objRefCount.Obj;
		}

		// obj must be set when we know we need to construct a new object
		public int IncrementRefCount(Tid id, TObject obj = null)
		{
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid)))
				return int.MinValue; // error
			
			ObjRefCount<TObject> objRefCount;
			idToObjRefCount.TryGetValue(id, out objRefCount);
			// Only the first reference stores obj; on later increments the passed obj is ignored.
			if (objRefCount.Obj == null)
			{
				if (obj == null)
				{
					Debug.LogError("IdentifiedRefCounting.IncrementRefCount: null obj for the first ref increment: " + id);
					return 0;
				}
				
				objRefCount.Obj = obj;
				objToTid[obj] = id;
			}
			objRefCount.RefCount++;
			
			// ObjRefCount is a struct holding a copy, so changes must be written back into the
			// dictionary.
			idToObjRefCount[id] = objRefCount;
			return objRefCount.RefCount;
		}

		public int DecrementRefCount(TObject obj)
		{
			if (obj == null)
				return int.MinValue; // error

			Tid id = default(Tid);
			// An object that was never registered leaves id at its default, so the call below
			// returns int.MinValue.
			objToTid.TryGetValue(obj, out id);
			
			return DecrementRefCount(id);
		}

		public int DecrementRefCount(Tid id)
		{
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid)))
				return int.MinValue; // error
			
			ObjRefCount<TObject> objRefCount;
			if (!idToObjRefCount.TryGetValue(id, out objRefCount))
			{
				Debug.LogError("IdentifiedRefCounting.DecrementRefCount: ref count is already 0 for " + id);
				return 0;
			}
			
			objRefCount.RefCount--;
			
			// At zero both maps drop the entry, so the next increment for this id needs a new obj.
			if (objRefCount.RefCount == 0)
			{
				idToObjRefCount.Remove(id);
				objToTid.Remove(objRefCount.Obj);
			}
			else if (objRefCount.RefCount > 0)
			{
				idToObjRefCount[id] = objRefCount;
			}
			
			return objRefCount.RefCount;
		}
	}
}
