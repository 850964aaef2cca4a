/*
 * Tracks one resource load on behalf of LodResourceLoader, which sets the result, marks completion
 * and registers the cancelable works this load waits on. Cancel acts only once and passes on to
 * every dependency still registered. Completion empties the list, so a Cancel after completion
 * reaches none of them.
 */
using System.Collections.Generic;

namespace Evrerel
{
	/// <summary>
	/// Handle of one load: the resource once completed, and cancellation that reaches every work
	/// it waits on.
	/// </summary>
	public class LodResourceLoadWork<T> : LodResourceLoader.ILoadWorkInternal where T : class
	{
		private readonly List<ICancelable> _dependencies = new List<ICancelable>();

		public T LoadedResource { get; private set; }
		public bool IsCompleted { get; private set; }
		public bool IsCanceled { get; private set; }

		public void Cancel()
		{
			if (IsCanceled)
				return;
			IsCanceled = true;
			// The loop runs over a copy; a dependency added while it runs is canceled straight
			// away by AddDependency, because IsCanceled is already set.
			var dependencies = _dependencies.ToArray();
			_dependencies.Clear();
			foreach (var dependency in dependencies)
				dependency.Cancel();
		}

		void LodResourceLoader.ILoadWorkInternal.SetLoadedResource(object lodResource)
		{
			// An object of another type leaves LoadedResource null.
			LoadedResource = lodResource as T;
		}

		void LodResourceLoader.ILoadWorkInternal.MarkCompleted()
		{
			IsCompleted = true;
			_dependencies.Clear();
		}

		void LodResourceLoader.ILoadWorkInternal.AddDependency(ICancelable cancelable)
		{
			// A dependency registered after cancellation is canceled immediately and never stored.
			if (IsCanceled)
				cancelable.Cancel();
			else
				_dependencies.Add(cancelable);
		}
	}
}
