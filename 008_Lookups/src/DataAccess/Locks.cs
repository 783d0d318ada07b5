using System;
using System.Threading;

namespace DataAccess
{
	public static class Locks
	{
		/// <summary>
		/// Takes the write lock; disposing the result releases it.
		/// </summary>
		public static IDisposable Acquire(ReaderWriterLockSlim sync)
		{
			sync.EnterWriteLock();
			return new Releaser(sync);
		}

		private sealed class Releaser : IDisposable
		{
			private ReaderWriterLockSlim sync;

			public Releaser(ReaderWriterLockSlim sync)
			{
				this.sync = sync;
			}

			public void Dispose()
			{
				Interlocked.Exchange(ref sync, null)?.ExitWriteLock();
			}
		}
	}
}
