namespace Evrerel
{
	/// <summary>
	/// Loaded resources shared by name, level and type while someone holds a reference; a
	/// persistent resource keeps one reference of its own and stays for good.
	/// </summary>
	public static class LodResourceCache
	{
		private static readonly IdentifiedRefCounting<string, object> _resources = new IdentifiedRefCounting<string, object>();

		private static string Key<T>(string name, int? lod) where T : class
		{
			return typeof(T).FullName + "|" + name + "|" + lod;
		}

		public static LodResource<T> GetResource<T>(string name, int? lod) where T : class
		{
			return _resources.GetCachedObj(Key<T>(name, lod)) as LodResource<T>;
		}

		public static bool HasResource<T>(string name, int? lod) where T : class
		{
			return GetResource<T>(name, lod) != null;
		}

		public static void IncrementRefCount<T>(LodResource<T> resource) where T : class
		{
			_resources.IncrementRefCount(Key<T>(resource.Name, resource.Lod), resource);
		}

		public static void DecrementRefCount<T>(LodResource<T> resource) where T : class
		{
			_resources.DecrementRefCount(Key<T>(resource.Name, resource.Lod));
		}

		public static void AddPersistentResource<T>(LodResource<T> resource) where T : class
		{
			if (resource != null)
				IncrementRefCount(resource);
		}
	}
}
