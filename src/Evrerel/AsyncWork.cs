/*
 * Wraps a delegate with a one-way cancel flag: AsyncWork holds an action that is handed a
 * callback, BackgroundWork holds a plain action, and Cancel only sets IsCanceled for callers to
 * check.
 */
using System;

namespace Evrerel
{
	public class AsyncWork : ICancelable
	{
		public AsyncWork(Action<Action> action)
		{
			Action = action;
		}

		public Action<Action> Action
		{
			get;
			private set;
		}
		
		public bool IsCanceled
		{
			get;
			private set;
		}

		public void Cancel()
		{
			IsCanceled = true;
		}
	}

	public class BackgroundWork : ICancelable
	{
		public BackgroundWork(Action action)
		{
			Action = action;
		}

		public Action Action
		{
			get;
			private set;
		}
		
		public bool IsCanceled
		{
			get;
			private set;
		}

		public void Cancel()
		{
			IsCanceled = true;
		}
	}
}
