/*
 * Runs each triggered action on a background task, then waits the interval; actions triggered
 * meanwhile are dropped except the latest, which runs afterwards.
 */
using System;
using System.Threading.Tasks;

namespace Caching
{
	public class Debouncer
	{
		Action pending;
		readonly System.TimeSpan interval;
		readonly Action<Exception> onError;
		bool isRunning;
		readonly object sync = new object();
		public Debouncer(System.TimeSpan interval, Action<Exception> onError)
		{
			this.interval = interval;
			this.onError = onError;
		}
		public void Trigger(Action action)
		{
			lock (sync)
			{
				if (isRunning)
				{
					// Overwrites any earlier waiting action.
					pending = action;
					return;
				}
				isRunning = true;
				_ = Task.Run(async () =>
				{
					try
					{
						action.Invoke();
					}
					catch (System.Exception ex)
					{
						onError?.Invoke(ex);
					}
					await Task.Delay(interval);
					Action next = null;
					lock (sync)
					{
						// Cleared under the lock so that the rerun of the waiting action below can
						// start.
						isRunning = false;
						if (pending != null)
						{
							next = pending;
							pending = null;
						}
					}
					if (next != null)
					{
						Trigger(next);
					}
				});
			}
		}
	}
}
