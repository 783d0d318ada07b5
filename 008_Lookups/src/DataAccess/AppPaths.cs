using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using Caching;
using Microsoft.Data.Sqlite;
using Seldevel.Utils;

namespace DataAccess
{
	/// <summary>
	/// Where sessions are stored: the data folder, the open session stores, the databases a session writes
	/// to, and the writer that saves the sample sets the stores queue.
	/// </summary>
	public class AppPaths
	{
		private static readonly Dictionary<string, SessionStore> activeStores = new Dictionary<string, SessionStore>();

		private readonly Connections connections;
		private readonly Action<Exception> errorHandler;
		private readonly Action<Exception> warningHandler;
		private readonly ConcurrentQueue<PendingSample> pending = new ConcurrentQueue<PendingSample>();
		private int writing;

		public AppPaths(string dataDirectory, Connections connections, Action<Exception> errorHandler, Action<Exception> warningHandler)
		{
			DataDirectory = dataDirectory;
			this.connections = connections;
			this.errorHandler = errorHandler;
			this.warningHandler = warningHandler;
		}

		public static string DataDirectory { get; internal set; }

		/// <summary>
		/// The open session stores by session guid.
		/// </summary>
		public static Dictionary<string, SessionStore> GetActiveStores()
		{
			return activeStores;
		}

		public static SqliteConnection CreateConnection(string path, bool inMemory)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { DataSource = path };
			if (inMemory)
			{
				builder.Mode = SqliteOpenMode.Memory;
				builder.Cache = SqliteCacheMode.Shared;
			}

			return new SqliteConnection(builder.ToString());
		}

		public void ReportError(Exception exception)
		{
			errorHandler?.Invoke(exception);
		}

		public void ReportWarning(Exception exception)
		{
			warningHandler?.Invoke(exception);
		}

		public void RemoveSession(string sessionGuid)
		{
			lock (activeStores)
				activeStores.Remove(sessionGuid);
		}

		/// <summary>
		/// Where older data of sessions is kept apart, when there is such a place.
		/// </summary>
		public ISessionArchive GetArchive()
		{
			return null;
		}

		/// <summary>
		/// The path of a new database file of the session, its data starting at the given time.
		/// </summary>
		public string GetDatabasePath(string name, string sessionGuid, DateTime start)
		{
			string fileName = string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + start.ToString(" yyyy-MM-dd HHmmss") + ".pp2";
			return Path.Combine(DataDirectory, StringTable.DecodedString2(), sessionGuid, fileName);
		}

		/// <summary>
		/// The session's database for data at the given time (unix ms): the one whose times hold it, else the newest,
		/// whose times then take the time in.
		/// </summary>
		public CachedDatabase GetDatabaseFor(string sessionGuid, long timestamp)
		{
			DateTime time = DateTimeExtensions.FromUnixTime(timestamp);
			using (FileBucket.BucketLease lease = connections.GetBucket(sessionGuid).Open())
			{
				CachedDatabase found = lease.LastOrDefault(database => database.GetActiveRange().Contains(time));
				if (found != null)
					return found;
				CachedDatabase newest = lease.Latest ?? lease.Oldest;
				newest?.Include(time);
				return newest;
			}
		}

		public void GetTimeRange(out DateTime start, out DateTime end, string sessionGuid)
		{
			start = DateTime.MaxValue;
			end = DateTime.MinValue;
			using (FileBucket.BucketLease lease = connections.GetBucket(sessionGuid).Open())
			{
				foreach (CachedDatabase database in lease)
				{
					if (database.GetActiveRange().Start < start)
						start = database.GetActiveRange().Start;
					if (database.GetActiveRange().End > end)
						end = database.GetActiveRange().End;
				}
			}
		}

		/// <summary>
		/// Queues a sample set to be saved; the writer saves the queue in the background.
		/// </summary>
		public void Enqueue(PendingSample sample)
		{
			pending.Enqueue(sample);
			if (Interlocked.CompareExchange(ref writing, 1, 0) == 0)
				Task.Run(WritePending);
		}

		/// <summary>
		/// True while sample sets wait to be saved or are being saved.
		/// </summary>
		public bool HasPending()
		{
			return !pending.IsEmpty || Volatile.Read(ref writing) != 0;
		}

		/// <summary>
		/// Returns once the queued sample sets are saved.
		/// </summary>
		public void WaitForPending()
		{
			while (HasPending())
				Thread.Sleep(10);
		}

		private void WritePending()
		{
			try
			{
				while (pending.TryDequeue(out PendingSample first))
				{
					List<PendingSample> batch = new List<PendingSample> { first };
					while (pending.TryPeek(out PendingSample next) && next.GetSessionGuid() == first.GetSessionGuid() && pending.TryDequeue(out next))
						batch.Add(next);
					try
					{
						WriteSamples(first.GetSessionGuid(), batch);
					}
					catch (Exception ex)
					{
						ReportError(ex);
					}
				}
			}
			finally
			{
				Interlocked.Exchange(ref writing, 0);
				if (!pending.IsEmpty && Interlocked.CompareExchange(ref writing, 1, 0) == 0)
					Task.Run(WritePending);
			}
		}

		// Each database of the session gets its own sample sets; a database other than the oldest takes its
		// ids from the oldest, so that they follow on across the session's files.
		private void WriteSamples(string sessionGuid, List<PendingSample> batch)
		{
			SessionStore store;
			lock (activeStores)
				activeStores.TryGetValue(sessionGuid, out store);
			if (store == null)
				return;
			CachedDatabase oldest;
			using (FileBucket.BucketLease lease = connections.GetBucket(sessionGuid).Open())
				oldest = lease.Oldest;
			foreach (IGrouping<CachedDatabase, PendingSample> group in batch.GroupBy(item => GetDatabaseFor(sessionGuid, item.GetTimestamp())))
			{
				if (ReferenceEquals(group.Key, oldest))
					store.WriteSamples(group.Key, group);
				else
					store.WriteSamples(group.Key, oldest, group);
				foreach (PendingSample item in group)
					group.Key.ExtendLower(item.GetSequence());
				connections.WriteRange(group.Key);
			}
		}

		/// <summary>
		/// A sample set waiting to be saved, with its session and time (unix ms) and, from a remote
		/// collector, its sequence.
		/// </summary>
		public class PendingSample
		{
			private TimedEntry sample;
			private string sessionGuid;
			private long timestamp;
			private long sequence;

			public TimedEntry GetSample()
			{
				return sample;
			}

			public void SetSample(TimedEntry value)
			{
				sample = value;
			}

			public string GetSessionGuid()
			{
				return sessionGuid;
			}

			public void SetSessionGuid(string value)
			{
				sessionGuid = value;
			}

			public long GetTimestamp()
			{
				return timestamp;
			}

			public void SetTimestamp(long value)
			{
				timestamp = value;
			}

			public long GetSequence()
			{
				return sequence;
			}

			public void SetSequence(long value)
			{
				sequence = value;
			}
		}
	}
}
