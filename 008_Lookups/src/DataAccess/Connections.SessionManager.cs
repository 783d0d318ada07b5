using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using App.Metrics;
using App.Strings;
using Lookups;
using MagHubShared.SessionSyncState;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Utils;
using Utils;

namespace DataAccess
{
	/// <summary>
	/// The session storage in the data folder as the engine uses it (002's ISessionManager): the index database lists the
	/// sessions, their database files and the squads; each session is a SessionStore on its files.
	/// </summary>
	public partial class Connections : ISessionManager
	{
		private const string IndexFileName = "Sessions.db";

		private CancellationTokenSource closing;
		private AppPaths paths;
		private ISquadManager squads;
		private readonly List<SessionStore> stores = new List<SessionStore>();
		private MessageHandler messageHandlers;
		private MessageHandler statusHandlers;
		private ListCallback listHandlers;

		/// <summary>
		/// The storage in the folder: its index database made or brought up to date, the files it lists taken in.
		/// </summary>
		public static Connections Open(string dataDirectory, Action<Exception> errorHandler)
		{
			AppPaths.DataDirectory = dataDirectory;
			Directory.CreateDirectory(Path.Combine(dataDirectory, StringTable.DecodedString2()));
			CachedDatabase index = new CachedDatabase(IndexFileName, string.Empty, false, ResultKind.Unknown, string.Empty);
			SessionStore.PrepareDatabase(index);
			index.ExecuteWrite(SquadRepository.CreateTables);
			CancellationTokenSource closing = new CancellationTokenSource();
			Connections connections = new Connections(index, null, closing.Token, (database, ex) => errorHandler?.Invoke(ex));
			connections.closing = closing;
			connections.paths = new AppPaths(dataDirectory, connections, errorHandler, errorHandler);
			connections.squads = new SquadRepository(index, errorHandler);
			return connections;
		}

		/// <summary>
		/// Notes in the index the times the database's data covers and its highest sequence.
		/// </summary>
		public void WriteRange(CachedDatabase database)
		{
			master.ExecuteWrite(connection =>
			{
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "UPDATE SessionStorageFiles SET CreatedTime = @CreatedTime, LastWritten = @LastWritten, LastObjectID = @LastObjectID WHERE SessionDirectoryName = @Folder AND FileName = @FileName";
					command.Parameters.AddWithValue("@CreatedTime", database.GetActiveRange().Start.ToUnixTime());
					command.Parameters.AddWithValue("@LastWritten", database.GetActiveRange().End.ToUnixTime());
					command.Parameters.AddWithValue("@LastObjectID", database.GetLowerMark());
					command.Parameters.AddWithValue("@Folder", database.GetAlias());
					command.Parameters.AddWithValue("@FileName", database.GetFileName());
					command.ExecuteNonQuery();
				}
			});
		}

		public ICollectorSession CreateSessionWithOptions(string name, string host, string label = "", string filter = "", long startOffset = 0L, long endOffset = 0L, CollectorMode mode = CollectorMode.Local, bool autoStart = false, bool persist = false, long recordCount = 0L)
		{
			SessionStore store = new SessionStore(paths, this, name);
			store.SetDisplayName(host);
			store.SetCollectorMode(mode);
			store.SetSessionId(master.QueryRead(connection =>
			{
				using (ConnectedSingleCommand insert = master.GetOrCreateHelper<ConnectedSingleCommand>(false))
				{
					insert.FirstParameter.Value = name;
					insert.ExecuteNonQuery();
				}

				return connection.GetLastInsertIdLong();
			}));

			DateTime now = Clock.UtcNow;
			string path = paths.GetDatabasePath(host, name, now);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			CachedDatabase database = new CachedDatabase(Path.GetFileName(path), name, false, ResultKind.Unknown, name);
			database.SetVersion(store.GetSessionId());
			using (CachedDatabase.StoreSession session = database.OpenSession())
			{
				session.SetCreatedAt(now);
				session.SetLastUsed(now);
			}

			SessionStore.PrepareDatabase(database);
			database.ExecuteWrite(connection =>
			{
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "INSERT INTO Sessions (ID, SessionID) VALUES (@DbID, @SessionID)";
					command.Parameters.AddWithValue("@DbID", store.GetSessionId());
					command.Parameters.AddWithValue("@SessionID", name);
					command.ExecuteNonQuery();
				}
			});
			master.ExecuteWrite(connection =>
			{
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "INSERT INTO SessionStorageFiles (SessionDbID, CreatedTime, LastWritten, SizeLimit, FinalSize, LastObjectID, LastCommentUpdateID, SessionUniqueID, FileName, SessionDirectoryName) VALUES (@SessionDbID, @Time, @Time, 0, 0, 0, 0, @SessionUniqueID, @FileName, @Folder)";
					command.Parameters.AddWithValue("@SessionDbID", store.GetSessionId());
					command.Parameters.AddWithValue("@Time", now.ToUnixTime());
					command.Parameters.AddWithValue("@SessionUniqueID", name);
					command.Parameters.AddWithValue("@FileName", database.GetFileName());
					command.Parameters.AddWithValue("@Folder", name);
					command.ExecuteNonQuery();
					command.CommandText = "UPDATE Sessions SET MagnetoID = @MagnetoID WHERE ID = @SessionDbID";
					command.Parameters.AddWithValue("@MagnetoID", label);
					command.ExecuteNonQuery();
				}
			});
			Register(database);
			store.UpdateSessionRow(master);
			store.UpdateSessionRow(database);
			return Keep(store);
		}

		public ICollectorSession OpenSession(string sessionId, bool create)
		{
			lock (AppPaths.GetActiveStores())
				if (AppPaths.GetActiveStores().TryGetValue(sessionId, out SessionStore active))
					return active;
			long id = FindSessionDbId(sessionId);
			if (id == 0)
				return create ? CreateSessionWithOptions(sessionId, sessionId) : null;
			using (FileBucket.BucketLease lease = GetBucket(sessionId).Open())
				foreach (CachedDatabase database in lease)
					SessionStore.PrepareDatabase(database);
			return Keep(new SessionStore(paths, this, sessionId, id));
		}

		// The store takes the session's lock and reads its row; it is the session's open store from now on.
		private SessionStore Keep(SessionStore store)
		{
			store.TryOpen(store.GetSessionGuid());
			lock (AppPaths.GetActiveStores())
				AppPaths.GetActiveStores()[store.GetSessionGuid()] = store;
			lock (stores)
				stores.Add(store);
			listHandlers?.Invoke(GetSessionIds().ToList());
			return store;
		}

		private long FindSessionDbId(string sessionId)
		{
			return master.QueryRead(connection =>
			{
				using (ConnectionTextCommand query = master.GetOrCreateHelper<ConnectionTextCommand>(false))
				{
					query.FirstParameter.Value = sessionId;
					return ScalarConverter.ToValue<long>(query.QueryScalar(), 0L);
				}
			});
		}

		public void DeleteSession(string sessionId)
		{
			SessionStore store = (SessionStore)OpenSession(sessionId, false);
			if (store == null)
				return;
			long id = store.GetSessionId();
			store.Cancel();
			store.Delete();
			lock (stores)
				stores.Remove(store);
			master.ExecuteWrite(connection =>
			{
				using (SingleStringCommand command = master.GetOrCreateHelper<SingleStringCommand>(false))
				{
					command.FirstParameter.Value = sessionId;
					command.ExecuteNonQuery();
				}

				using (TextCommandF command = master.GetOrCreateHelper<TextCommandF>(false))
				{
					command.SetCommandText(id.ToString());
					command.ExecuteNonQuery();
				}
			});
			listHandlers?.Invoke(GetSessionIds().ToList());
		}

		public void RemoveSession(int sessionId)
		{
			ISessionSnapshot snapshot = ReadSnapshots(" WHERE ID = " + sessionId).FirstOrDefault();
			if (snapshot != null)
				DeleteSession(snapshot.SessionID);
		}

		public ISessionSnapshot[] GetSnapshots()
		{
			return ReadSnapshots(string.Empty);
		}

		public ISessionSnapshot GetSnapshot(string sessionId)
		{
			return ReadSnapshots(" WHERE SessionID = @SessionID", sessionId).FirstOrDefault();
		}

		public ISessionSnapshot[] GetSnapshotsFor(string sessionId)
		{
			return ReadSnapshots(" WHERE SessionID = @SessionID", sessionId);
		}

		// The index's session rows, with the times their files cover.
		private ISessionSnapshot[] ReadSnapshots(string filter, string sessionId = null)
		{
			List<SessionSnapshot> snapshots = master.QueryRead(connection =>
			{
				List<SessionSnapshot> found = new List<SessionSnapshot>();
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT SessionID, TargetDescription, PersistenceMode, AdHocLoadCycles, DynamicDnsMode, MagnetoID, CollectorMode, SentinelID, SentinelDbID FROM Sessions" + filter;
					if (sessionId != null)
						command.Parameters.AddWithValue("@SessionID", sessionId);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							found.Add(new SessionSnapshot
							{
								SessionID = reader.GetString(0),
								TargetDescription = reader.GetValue(1) as string,
								PersistenceMode = (SessionPersistenceMode)reader.GetInt32(2),
								AdHocLoadCycles = reader.GetInt32(3),
								DynamicDnsMode = (DynamicDnsMode)reader.GetInt32(4),
								MagnetoID = reader.GetValue(5) as string,
								CollectorMode = (CollectorMode)reader.GetInt32(6),
								SentinelID = reader.GetValue(7) as string,
								HubSentinelID = reader.GetInt64(8)
							});
						}
					}
				}

				return found;
			});
			foreach (SessionSnapshot snapshot in snapshots)
			{
				paths.GetTimeRange(out DateTime start, out DateTime end, snapshot.SessionID);
				snapshot.StartTime = start;
				snapshot.EndTime = end;
				ReadTargetHost(snapshot);
			}

			return snapshots.ToArray();
		}

		// The target's address and name, from the host the session's oldest database names as its target (none: IPAddress.None).
		private void ReadTargetHost(SessionSnapshot snapshot)
		{
			snapshot.TargetIP = IPAddress.None;
			using (FileBucket.BucketLease lease = GetBucket(snapshot.SessionID).Open())
			{
				lease.Oldest?.ExecuteRead(connection =>
				{
					using (SqliteCommand command = connection.CreateCommand())
					{
						command.CommandText = "SELECT Address, Hostname FROM Hosts WHERE ID = (SELECT TargetHost FROM Sessions LIMIT 1)";
						using (SqliteDataReader reader = command.ExecuteReader())
						{
							if (reader.Read() && IPAddress.TryParse(reader.GetValue(0) as string, out IPAddress address))
							{
								snapshot.TargetIP = address;
								snapshot.TargetName = reader.GetValue(1) as string;
							}
						}
					}
				});
			}
		}

		public string[] GetSessionIds()
		{
			return GetSnapshots().Select(snapshot => snapshot.SessionID).ToArray();
		}

		public string ResolveSessionId(string name)
		{
			return FindSessionDbId(name) == 0 ? null : name;
		}

		public Task<long> GetSessionSizeAsync(string sessionId)
		{
			return Task.Run(() =>
			{
				long count = 0;
				using (FileBucket.BucketLease lease = GetBucket(sessionId).Open())
				{
					foreach (CachedDatabase database in lease)
					{
						count += database.QueryRead(connection =>
						{
							using (EmptyCommandA query = database.GetOrCreateHelper<EmptyCommandA>(false))
								return ScalarConverter.ToValue<long>(query.QueryScalar(), 0L);
						});
					}
				}

				return count;
			});
		}

		public void GetSessionTimeRange(out DateTime start, out DateTime end, string sessionId)
		{
			paths.GetTimeRange(out start, out end, sessionId);
		}

		public string GetSessionSummary(string sessionId)
		{
			return GetSnapshot(sessionId)?.TargetDescription ?? string.Empty;
		}

		public bool HasPendingChanges()
		{
			return paths.HasPending();
		}

		public ISquadManager SquadManager
		{
			get { return squads; }
		}

		public IAlertConfigManager AlertConfigManager
		{
			get { return null; }
		}

		public void ApplySyncState(ISessionSyncState state)
		{
		}

		public void SetAutoSave(bool enabled)
		{
		}

		public void ParseSessionRange(string text, out string sessionId, out string host, out DateTimeRange range)
		{
			sessionId = string.Empty;
			host = string.Empty;
			range = new DateTimeRange(default(DateTime), default(DateTime));
		}

		public byte[] ExportSessions()
		{
			return new byte[0];
		}

		public SessionQuery ImportSession(string path)
		{
			return new SessionQuery();
		}

		public Task SendSessionsAsync(IEnumerable<string> sessionIds, string destination)
		{
			return Task.CompletedTask;
		}

		public void SubscribeMessage(MessageHandler handler)
		{
			messageHandlers += handler;
		}

		public void UnsubscribeMessage(MessageHandler handler)
		{
			messageHandlers -= handler;
		}

		public void SubscribeStatus(MessageHandler handler)
		{
			statusHandlers += handler;
		}

		public void UnsubscribeStatus(MessageHandler handler)
		{
			statusHandlers -= handler;
		}

		public void SubscribeList(ListCallback callback)
		{
			listHandlers += callback;
		}

		public void UnsubscribeList(ListCallback callback)
		{
			listHandlers -= callback;
		}

		/// <summary>
		/// Saves what is queued, lets the open sessions go and closes every database.
		/// </summary>
		public void Dispose()
		{
			paths.WaitForPending();
			lock (stores)
			{
				foreach (SessionStore store in stores)
				{
					Flush(store.GetSessionGuid());
					store.Cancel();
					paths.RemoveSession(store.GetSessionGuid());
				}

				stores.Clear();
			}

			fileCache.Dispose();
			using (CachedDatabase.StoreSession session = master.OpenSession())
				session.CloseSession(true);
			closing.Cancel();
		}
	}
}
