/*
 * Keeps CachedDatabase files in buckets keyed by a string, which is the alias for entries loaded
 * from the index. Each bucket is ordered by the start of its active range and tracks a latest
 * item. The constructor loads entries from an index database and then starts a monitor that closes
 * sessions idle for over a minute every 30 seconds. Range lookups stamp the opened time to keep
 * their matches alive. CloseConnection closes connections on the thread pool and counts them, and
 * Dispose closes every session and then blocks until those closes finish. lock(this) guards the
 * dictionary, and bucket leases guard bucket contents.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Utils;
using App.Strings;
using Lookups;
using c;

namespace DataAccess
{

	public class FileCache : IDisposable
	{
		/// <summary>
		/// Starts signalled, so Dispose returns at once when no close is pending; CloseConnection
		/// resets it, and the last finished close sets it again.
		/// </summary>
		private readonly ManualResetEvent connectionsClosed = new ManualResetEvent(true);
		private readonly Dictionary<string, FileBucket> buckets;
		private readonly List<SqliteConnection> closingConnections = new List<SqliteConnection>();
		private readonly CancellationToken cancellationToken;
		private readonly Action<CachedDatabase, Exception> errorHandler;
		private readonly Func<Connections.ConnectionInfo> connectionInfoFactory;

		public FileCache(CachedDatabase index, CachedDatabase template, CancellationToken cancellationToken, Action<CachedDatabase, Exception> errorHandler, Func<Connections.ConnectionInfo> connectionInfoFactory)
		{
			this.cancellationToken = cancellationToken;
			this.errorHandler = errorHandler;
			this.connectionInfoFactory = connectionInfoFactory;
			buckets = new Dictionary<string, FileBucket>();
			Load(index, template);
		}

		private void CloseAll()
		{
			lock (this)
			{
				foreach (var bucket in buckets.Values.ToList())
					using (var lease = bucket.Open())
					{
						foreach (var database in lease.Items)
							using (var session = database.OpenSession())
								session.CloseSession(false);
					}
			}

			// Waits outside lock(this), so closes running on the pool, which take only the
			// closingConnections lock, can finish.
			connectionsClosed.WaitOne();
		}

		public void Dispose()
		{
			CloseAll();
		}

		/// <summary>
		/// A missing key yields a new bucket that is not stored, so readers see an empty lease and
		/// anything written to it is not kept.
		/// </summary>
		public FileBucket GetPartition(string key)
		{
			lock (this)
			{
				if (!buckets.TryGetValue(key, out FileBucket bucket))
					return new FileBucket();

				return bucket;
			}
		}

		/// <summary>
		/// Looks up the bucket from the database's alias, not the caller's key, and returns the
		/// item with the greatest range start.
		/// </summary>
		private CachedDatabase RefreshLatest(CachedDatabase database)
		{
			if (database == null)
				return null;
			var bucket = GetPartition(database.GetAlias());
			using (var lease = bucket.Open())
			{
				if (lease == null)
					return database;
				lease.Latest = lease.MaxBy(item => item.GetActiveRange().Start);
				return lease.Latest;
			}
		}

		public CachedDatabase GetCurrent(string key)
		{
			var bucket = GetPartition(key);
			using (var lease = bucket.Open())
			{
				// An empty bucket gives null; a non-empty one with no Latest throws, since only
				// Add, Sort, Release and Prune set it.
				if (lease.Count == 0)
					return null;

				if (lease.Latest == null)
					throw new Exception(StringTable.DecodedString10());

				return lease.Latest;
			}
		}

		public List<CachedDatabase> GetInRange(string key, DateTime start, DateTime end)
		{
			var now = Utils.Clock.UtcNow;

			var bucket = GetPartition(key);
			var matches = new List<CachedDatabase>();

			using (var lease = bucket.Open())
			{
				foreach (var database in lease)
				{
					// Inclusive overlap test: a database active from 10 to 20 matches a query of
					// 20 to 30 because 20 <= 20, but not a query of 21 to 30.
					var matchesLookedFor = start <= database.GetActiveRange().End && database.GetActiveRange().Start <= end;
					if (matchesLookedFor)
						matches.Add(database);
				}

				// No match returns null rather than an empty list.
				if (!matches.Any())
					return null;
			}


			// Stamping the opened time keeps the monitor, which closes sessions opened over a
			// minute ago, from closing these matches soon.
			foreach (var match in matches)
				using (var session = match.OpenSession())
					session.SetOpenedAt(now);

			return matches;
		}

		public CachedDatabase GetFirstInRange(string key, DateTime start, DateTime end)
		{
			var now = Utils.Clock.UtcNow;

			var bucket = GetPartition(key);
			using (var lease = bucket.Open())
			{
				// Only an exact match of both range ends counts here, unlike the overlap test in
				// GetInRange.
				var found = lease.FirstOrDefault(item => item.GetActiveRange().Start == start && item.GetActiveRange().End == end);
				if (found == null)
					return null;
				using (var session = found.OpenSession())
				{
					session.SetOpenedAt(now);
					return found;
				}
			}
		}

		public void Add(CachedDatabase database, string key)
		{
			// Databases from Load already have a closer, so they are not hooked a second time.
			if (database.connectionCloser == null)
			{
				database.connectionCloser += CloseConnection;
			}

			FileBucket bucket;
			lock (this)
			{
				if (!buckets.TryGetValue(key, out bucket) || bucket == null)
				{
					var newWrapper = new FileBucket();
					bucket = newWrapper;
					buckets[key] = newWrapper;
				}
			}

			DateTimeRange range;
			range = database.GetActiveRange();

			using (var lease = bucket.Open())
			{
				// A database whose file path is already in the bucket is ignored, before any error
				// callbacks are attached.
				if (lease.Any(item => item.GetFilePath().Equals(database.GetFilePath())))
					return;

				// Errors go to errorHandler with this database, and a second callback releases the
				// database from its bucket.
				database.AddError(error => errorHandler.Invoke(database, error));
				database.AddError(() => Release(database));

				if (lease.Any())
				{
					// Keeps the list sorted by range start: the new item goes right after the last
					// item that starts strictly earlier. With starts 1, 3, 5, a start of 4 lands
					// at index 2, 0 goes to the front, 6 goes to the end, and 3 goes before the
					// existing 3.
					var previous = lease.LastOrDefault(item => item.GetActiveRange().Start < range.Start);

					if (previous == null)
					{
						lease.Insert(0, database);
					}
					else
					{
						var position = lease.IndexOf(previous);
						if (position != lease.Count - 1)
						{
							lease.Insert(position + 1, database);
						}
						else
						{
							lease.Add(database);
						}
					}
				}
				else
					lease.Add(database);

				lease.Latest = RefreshLatest(lease.MaxBy(item => item.GetActiveRange().Start));
			}
		}

		public bool Contains(string key)
		{
			lock (this)
			{
				// True only when the bucket holds an item in temporary mode, not merely when the
				// key exists.
				if (buckets.TryGetValue(key, out FileBucket bucket))
					using (var lease = bucket.Open())
						return lease?.Any(item => item.IsTemporaryMode()) ?? false;
				return false;
			}
		}

		private void CloseConnection(SqliteConnection connection)
		{
			// Closed or broken connections are skipped and never counted.
			if (connection == null || connection.State == System.Data.ConnectionState.Closed || connection.State == System.Data.ConnectionState.Broken) return;
			lock (closingConnections)
			{
				closingConnections.Add(connection);
				// The reset happens under the same lock as the list change, so a waiter cannot see
				// the event set while a close is still queued.
				connectionsClosed.Reset();
			}

			Task.Run(() =>
			{
				try
				{
					connection.Close();
				}
				finally
				{
					lock (closingConnections)
					{
						closingConnections.Remove(connection);
						if (closingConnections.Count == 0)
							connectionsClosed.Set();
					}
				}

				connection.Dispose();
			});
		}

		public void Remove(string key)
		{
			lock (this)
				buckets.Remove(key);
		}

		public void ClearAll()
		{
			// Only drops temporary-mode items from every bucket.
			lock (this)
				foreach (var bucket in buckets.Values)
					using (var lease = bucket.Open())
						lease.RemoveWhere(item => item.IsTemporaryMode());
		}

		public void Sort(string key)
		{
			var bucket = GetPartition(key);
			if (bucket != null)
				using (var lease = bucket.Open())
				{
					// Drops temporary-mode items and recomputes Latest; the order of the remaining
					// items is not changed.
					lease.RemoveWhere(item => item.IsTemporaryMode());
					lease.Latest = RefreshLatest(lease.MaxBy(item => item.GetActiveRange().Start));
				}
		}

		private void Release(CachedDatabase database)
		{
			var bucket = GetPartition(database.GetAlias());
			if (bucket != null)
				using (var lease = bucket.Open())
				{
					// Runs from the error callback set up in Add. It removes the database and
					// recomputes Latest, then closes the database's session after the lease is
					// released.
					lease.Remove(database);
					lease.Latest = RefreshLatest(lease.MaxBy(item => item.GetActiveRange().Start));
				}

			using (var session = database.OpenSession())
				session.CloseSession(false);
		}

		private void Load(CachedDatabase index, CachedDatabase template)
		{
			lock (this)
				using (var session = index.OpenSession())
				{
					// Maps column 0 to column 1 of the first query, keeping only rows whose second
					// value is not null; a repeated key makes Dictionary.Add throw.
					var any = new Dictionary<long, long>();

					index.ExecuteRead(connection =>
					{
						using (var command = connection.CreateCommand())
						{
							command.CommandText = StringTable.LookupText396();
								using (var reader = command.ExecuteReader())
									while (reader.Read())
									{
										var value = ScalarConverter.ToValue<long?>(reader.GetValue(1), default(long?));
										if (value.HasValue)
											any.Add(reader.GetInt64(0), value.Value);
									}
						}
					});

					using (var command = index.GetOrCreateHelper<StatusCodeCommand>(false))
					using (var reader = command.Execute())
						while (reader.Read())
						{
							var name = reader.GetString(1);
							var folder = reader.GetString(2);
							// An empty folder marks a shared database cloned from template. Shared
							// rows are skipped when template is null, and other rows are skipped
							// when their file does not exist.
							var isShared = folder.Length == 0;
							var path = Path.Combine(AppPaths.DataDirectory, StringTable.DecodedString2(), folder, name);

							var lastUsed = reader.GetInt64(4).FromUnixTime();
							var createdAt = reader.GetInt64(3).FromUnixTime();
							var alias = reader.GetString(5);

							var version = reader.GetInt64(0);
							var sizeLimit = reader.GetInt64(6);
							if (!(isShared && template == null))
								if (!(!isShared && !File.Exists(path)))
								{
									var database = isShared ? template.Clone(template) : new CachedDatabase(name, folder, false, ResultKind.Unknown, alias);
									database.connectionCloser += CloseConnection;
									using (var databaseSession = database.OpenSession())
									{
										databaseSession.SetLastUsed(lastUsed);
										databaseSession.SetCreatedAt(createdAt);
										database.SetVersion(version);
										database.SetAlias(alias);
										database.SetSizeLimit(sizeLimit);

										long storedLimit;
										if (any.TryGetValue(version, out storedLimit))
											database.SetSealed(storedLimit == sizeLimit);
									}

									// Add enters lock(this) again on the same thread, which
									// Monitor allows.
									Add(database, database.GetAlias());
								}
						}
				}
				// Runs after the lock and the session are released, because the lock statement
				// covers only the using block.
				StartMonitor();
		}

		private void StartMonitor()
		{
			Task.Factory.StartNew(MonitorAsync, TaskCreationOptions.LongRunning, cancellationToken);
		}

		private async Task MonitorAsync(object state)
		{
			while (!cancellationToken.IsCancellationRequested)
			{
				// On cancellation, Task.Delay throws TaskCanceledException, which ends the loop.
				await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);

				var threshold = Utils.Clock.UtcNow - TimeSpan.FromMinutes(1);

				var candidates = new List<CachedDatabase>();
				string[] keys;
				lock (this)
					keys = buckets.Keys.ToArray();

				foreach (var key in keys)
					using (var lease = GetPartition(key).Open())
						candidates.AddRange(lease.Where(item => item.HasConnection()));

				// Sessions opened before the one-minute threshold are closed unless the database
				// is temporary or of memory kind.
				foreach (var database in candidates)
					using (var session = database.OpenSession())
						if (session.GetOpenedAt() < threshold)
							if (!database.IsTemporaryMode())
								if (!database.IsMemoryKind())
									session.CloseSession(false);
			}
		}

		public void Prune(string key)
		{
			lock (this)
			{
				if (!buckets.TryGetValue(key, out FileBucket bucket))
					return;

				using (var lease = bucket.Open())
				{
					// ToList forces the lazy Select to run, so sessions of memory-kind items close
					// before those items are removed.
					lease.Where(item => item.IsMemoryKind()).Select(item => { using (var session = item.OpenSession()) session.CloseSession(false); return item; }).ToList();

					lease.RemoveWhere(item => item.IsMemoryKind());
					lease.Oldest = null;
					// Latest is recomputed only when items remain.
					if (lease.Any())
						lease.Latest = RefreshLatest(lease.MaxBy(item => item.GetActiveRange().Start));
				}
			}
		}
	}
}
