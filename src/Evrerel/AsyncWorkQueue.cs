using System;
using System.Collections.Generic;

namespace Evrerel
{
	/// <summary>
	/// Runs queued works one after another: a work gets a completion action and the next work
	/// starts only once that action is called. Canceled works that have not started are skipped.
	/// </summary>
	public class AsyncWorkQueue
	{
		private readonly Queue<AsyncWork> _works = new Queue<AsyncWork>();
		private AsyncWork _current;

		public AsyncWork EnqueueWork(Action<Action> action)
		{
			var work = new AsyncWork(action);
			_works.Enqueue(work);
			if (_current == null)
				StartNext();
			return work;
		}

		public void Clear()
		{
			_works.Clear();
		}

		public bool IsProcessing()
		{
			return _current != null || _works.Count > 0;
		}

		private void StartNext()
		{
			while (_current == null && _works.Count > 0)
			{
				var work = _works.Dequeue();
				if (work.IsCanceled)
					continue;
				_current = work;
				// Completion counts once, for the work that is running.
				work.Action(() =>
				{
					if (_current != work)
						return;
					_current = null;
					StartNext();
				});
			}
		}
	}
}
