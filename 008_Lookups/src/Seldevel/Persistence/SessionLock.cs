using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Seldevel.Persistence
{
	/// <summary>
	/// A lock on a session or squad by name, held by one user at a time on this machine: a count within
	/// this process and, while it is taken, a lock file that other processes cannot open (named
	/// semaphores do not exist on every platform).
	/// </summary>
	public class SessionLock
	{
		private static readonly Dictionary<string, SessionLock> opened = new Dictionary<string, SessionLock>();

		private readonly SemaphoreSlim count;
		private readonly string path;
		private FileStream file;

		public SessionLock(int initialCount, int maximumCount, string name)
		{
			count = new SemaphoreSlim(initialCount, maximumCount);
			path = Path.Combine(Path.GetTempPath(), string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + ".lock");
			lock (opened)
				opened[name] = this;
		}

		public static bool TryOpenExisting(string name, out SessionLock sessionLock)
		{
			lock (opened)
				return opened.TryGetValue(name, out sessionLock);
		}

		public bool Wait(int millisecondsTimeout)
		{
			if (!count.Wait(millisecondsTimeout))
				return false;
			try
			{
				file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				return true;
			}
			catch (IOException)
			{
				count.Release();
				return false;
			}
		}

		public void Release()
		{
			Interlocked.Exchange(ref file, null)?.Dispose();
			count.Release();
		}
	}
}
