using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace DataAccess
{
	/// <summary>
	/// The databases of all sessions: the index (master) database, and each session's databases by its guid,
	/// oldest first (the oldest keeps the session's hosts and routes and gives its ids).
	/// </summary>
	public partial class Connections
	{
		private readonly CachedDatabase master;
		private readonly CancellationToken cancellationToken;
		private readonly FileCache fileCache;

		public Connections(CachedDatabase master, CachedDatabase template, CancellationToken cancellationToken, Action<CachedDatabase, Exception> errorHandler)
		{
			this.master = master;
			this.cancellationToken = cancellationToken;
			fileCache = new FileCache(master, template, cancellationToken, errorHandler, () => new ConnectionInfo());
		}

		/// <summary>
		/// The settings new connections are made with.
		/// </summary>
		public class ConnectionInfo
		{
		}

		public bool IsOpen()
		{
			return !cancellationToken.IsCancellationRequested;
		}

		public CachedDatabase GetMaster()
		{
			return master;
		}

		/// <summary>
		/// The session's databases; an empty set for a session that has none.
		/// </summary>
		public FileBucket GetBucket(string sessionGuid)
		{
			FileBucket bucket = fileCache.GetPartition(sessionGuid);
			using (FileBucket.BucketLease lease = bucket.Open())
			{
				if (lease.Oldest == null && lease.Count > 0)
					lease.Oldest = lease[0];
			}

			return bucket;
		}

		/// <summary>
		/// The session's databases, or null for a session that has none.
		/// </summary>
		public FileBucket FindBucket(string sessionGuid)
		{
			FileBucket bucket = GetBucket(sessionGuid);
			using (FileBucket.BucketLease lease = bucket.Open())
				return lease.Count == 0 ? null : bucket;
		}

		/// <summary>
		/// The session's databases with the oldest taken again.
		/// </summary>
		public FileBucket ReloadBucket(string sessionGuid)
		{
			FileBucket bucket = fileCache.GetPartition(sessionGuid);
			using (FileBucket.BucketLease lease = bucket.Open())
				lease.Oldest = lease.FirstOrDefault();
			return bucket;
		}

		public List<CachedDatabase> GetDatabases(string sessionGuid, DateTime start, DateTime end)
		{
			return fileCache.GetInRange(sessionGuid, start, end);
		}

		public void Register(CachedDatabase database)
		{
			fileCache.Add(database, database.GetAlias());
			ReloadBucket(database.GetAlias());
		}

		/// <summary>
		/// Adds the batch's databases to its session; with replace, the session's in-memory databases go first.
		/// </summary>
		public void AddBatch(ItemBatch batch, bool replace)
		{
			if (replace)
				fileCache.Prune(batch.Label);
			foreach (CachedDatabase database in batch.Items)
				Register(database);
		}

		/// <summary>
		/// Closes the session's databases, deletes their files and forgets them; false when there were none.
		/// </summary>
		public bool ReleaseSession(string sessionGuid)
		{
			FileBucket bucket = FindBucket(sessionGuid);
			if (bucket == null)
				return false;
			using (FileBucket.BucketLease lease = bucket.Open())
			{
				foreach (CachedDatabase database in lease)
				{
					using (CachedDatabase.StoreSession session = database.OpenSession())
						session.CloseSession(true);
					if (!database.IsTemporaryMode() && !database.IsMemoryKind())
						File.Delete(database.GetFilePath());
				}
			}

			fileCache.Remove(sessionGuid);
			return true;
		}

		/// <summary>
		/// Closes the session's file connections, so that all written is in its files (its comments are read again by the next
		/// collector that loads it), and notes their times in the index.
		/// </summary>
		public void Flush(string sessionGuid)
		{
			using (FileBucket.BucketLease lease = GetBucket(sessionGuid).Open())
			{
				foreach (CachedDatabase database in lease.Where(database => !database.IsTemporaryMode() && !database.IsMemoryKind()))
				{
					WriteRange(database);
					database.CommentsLoaded = false;
					using (CachedDatabase.StoreSession session = database.OpenSession())
						session.CloseSession(true);
				}
			}
		}

		// The index keeps a row for each session as the session's own database does: once the store has
		// taken a change, its row is written again into the index.
		public void SetDynamicDnsMode(string sessionGuid, DynamicDnsMode mode)
		{
			UpdateIndex(sessionGuid);
		}

		public void SetLoaded(string sessionGuid, bool loaded)
		{
			UpdateIndex(sessionGuid);
		}

		public void SetPersistenceMode(string sessionGuid, SessionPersistenceMode mode)
		{
			UpdateIndex(sessionGuid);
		}

		public void StartDownload(string sessionGuid, string remoteKey, long remoteId, long startedAt)
		{
			UpdateIndex(sessionGuid);
		}

		public void StopDownload(string sessionGuid)
		{
			UpdateIndex(sessionGuid);
		}

		private void UpdateIndex(string sessionGuid)
		{
			if (AppPaths.GetActiveStores().TryGetValue(sessionGuid, out SessionStore store))
				store.UpdateSessionRow(master);
		}
	}
}
