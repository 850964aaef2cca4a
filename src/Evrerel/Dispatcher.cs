using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	/// <summary>
	/// Runs work on the main thread: actions and coroutines added from any thread start in the
	/// next Update, in the order they were added.
	/// </summary>
	public class Dispatcher : Singleton<Dispatcher>
	{
		private static readonly List<object> queue = new List<object>();

		public static void Add(Action action)
		{
			lock (queue)
				queue.Add(action);
		}

		public static void Add(IEnumerator routine)
		{
			lock (queue)
				queue.Add(routine);
		}

		private void Update()
		{
			object[] work;
			lock (queue)
			{
				work = queue.ToArray();
				queue.Clear();
			}

			foreach (object item in work)
			{
				try
				{
					IEnumerator routine = item as IEnumerator;
					if (routine != null)
						StartCoroutine(routine);
					else
						((Action)item)();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		public override void OnDestroy()
		{
			// Work not yet run is dropped with the dispatcher that was to run it.
			lock (queue)
				queue.Clear();
			base.OnDestroy();
		}
	}
}
