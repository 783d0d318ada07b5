using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using App.Strings;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Utils;

namespace DataAccess
{
	/// <summary>
	/// One database of a session: a file, the in-memory database of a session not saved yet, or the shared
	/// database that holds short sessions. Its connection stays open while it is in use; the statements made
	/// on it are kept with it; it knows the times its data covers and the highest ids it holds.
	/// </summary>
	public class CachedDatabase
	{
		private readonly object sync = new object();
		private readonly string fileName;
		private readonly string folder;
		private readonly bool inMemory;
		private readonly ResultKind kind;
		private bool temporary;
		private string alias;
		private long version;
		private long sizeLimit;
		private bool isSealed;
		private DateTime createdAt;
		private DateTime lastUsed;
		private DateTime openedAt;
		private long lowerMark;
		private long startId = -1;
		private long endId = -1;
		private SqliteConnection connection;
		private readonly Dictionary<Type, CommandBase> helpers = new Dictionary<Type, CommandBase>();
		private Action<Exception> errorHandlers;
		private Action failedHandlers;

		/// <summary>
		/// Takes a connection this database no longer needs, to close it (the file cache does so in the background).
		/// </summary>
		public Action<SqliteConnection> connectionCloser;

		/// <summary>
		/// True once the comments stored here have been read into the session.
		/// </summary>
		public bool CommentsLoaded { get; set; }

		public CachedDatabase(string fileName, string folder, bool inMemory, ResultKind kind, string alias)
		{
			this.fileName = fileName;
			this.folder = folder;
			this.inMemory = inMemory;
			this.kind = kind;
			this.alias = alias;
		}

		/// <summary>
		/// The same database as the given one, used for one more session kept in it (temporary mode).
		/// </summary>
		public CachedDatabase Clone(CachedDatabase source)
		{
			return new CachedDatabase(source.fileName, source.folder, source.inMemory, source.kind, source.alias) { temporary = true };
		}

		public string GetFileName()
		{
			return fileName;
		}

		public string GetFilePath()
		{
			return Path.Combine(AppPaths.DataDirectory, StringTable.DecodedString2(), folder, fileName);
		}

		public string GetAlias()
		{
			return alias;
		}

		public void SetAlias(string value)
		{
			alias = value;
		}

		/// <summary>
		/// The id of the session the database belongs to.
		/// </summary>
		public long GetVersion()
		{
			return version;
		}

		public void SetVersion(long value)
		{
			version = value;
		}

		public void SetSizeLimit(long value)
		{
			sizeLimit = value;
		}

		public bool IsSealedFlag()
		{
			return isSealed;
		}

		public void SetSealed(bool value)
		{
			isSealed = value;
		}

		public bool IsTemporaryMode()
		{
			return temporary;
		}

		public bool IsMemoryKind()
		{
			return inMemory;
		}

		public bool HasConnection()
		{
			return connection != null;
		}

		public DateTimeRange GetActiveRange()
		{
			return new DateTimeRange(createdAt, lastUsed);
		}

		/// <summary>
		/// Widens the times the database's data covers to take the time in.
		/// </summary>
		public void Include(DateTime time)
		{
			lock (sync)
			{
				if (time < createdAt)
					createdAt = time;
				if (time > lastUsed)
					lastUsed = time;
			}
		}

		/// <summary>
		/// The highest sequence (sync id) stored here.
		/// </summary>
		public long GetLowerMark()
		{
			return lowerMark;
		}

		public void ExtendLower(long sequence)
		{
			if (sequence > lowerMark)
				lowerMark = sequence;
		}

		/// <summary>
		/// Marks the highest host id as unknown (-1) once a host is added.
		/// </summary>
		public void SetStartId(long value)
		{
			startId = value;
		}

		/// <summary>
		/// Marks the highest route id as unknown (-1) once a route is added.
		/// </summary>
		public void SetEndId(long value)
		{
			endId = value;
		}

		public bool HasValidRange()
		{
			return startId != -1 && endId != -1;
		}

		/// <summary>
		/// Reads the highest ids of the hosts, routes, sample sets and comments again.
		/// </summary>
		public void Refresh()
		{
			ExecuteRead(open =>
			{
				startId = ReadSequence(open, StringTable.DecodedString319());
				endId = ReadSequence(open, StringTable.DecodedString324());
				ExtendLower(Math.Max(ReadSequence(open, StringTable.DecodedString2()), ReadSequence(open, StringTable.DecodedString311())));
			});
		}

		private static long ReadSequence(SqliteConnection open, string table)
		{
			using (SqliteCommand command = open.CreateCommand())
			{
				command.CommandText = StringTable.DecodedString284();
				command.Parameters.AddWithValue(StringTable.DecodedString285(), table);
				return ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L);
			}
		}

		public bool IsBehind(CachedDatabase source)
		{
			return lowerMark < source.lowerMark;
		}

		public void CopyStateFrom(CachedDatabase source)
		{
			lowerMark = source.lowerMark;
			startId = source.startId;
			endId = source.endId;
		}

		public void AddError(Action<Exception> handler)
		{
			errorHandlers += handler;
		}

		/// <summary>
		/// Adds what to do when the database cannot be opened.
		/// </summary>
		public void AddError(Action handler)
		{
			failedHandlers += handler;
		}

		public StoreSession OpenSession()
		{
			return new StoreSession(this);
		}

		/// <summary>
		/// The statement of type T on this database's connection; kept for the next call unless keep is false
		/// (then the caller disposes it).
		/// </summary>
		public T GetOrCreateHelper<T>(bool keep) where T : CommandBase, new()
		{
			lock (sync)
			{
				SqliteConnection open = Open();
				if (keep && helpers.TryGetValue(typeof(T), out CommandBase kept))
					return (T)kept;
				T helper = new T();
				helper.Attach(open);
				if (keep)
					helpers[typeof(T)] = helper;
				return helper;
			}
		}

		// Reads and writes are the same here: every use of the one connection takes the database's lock.
		public void ExecuteRead(Action<SqliteConnection> action)
		{
			QueryRead(open =>
			{
				action(open);
				return true;
			});
		}

		public void ExecuteWrite(Action<SqliteConnection> action)
		{
			ExecuteRead(action);
		}

		public T QueryRead<T>(Func<SqliteConnection, T> query)
		{
			lock (sync)
			{
				SqliteConnection open = Open();
				try
				{
					return query(open);
				}
				catch (Exception ex)
				{
					errorHandlers?.Invoke(ex);
					throw;
				}
			}
		}

		private SqliteConnection Open()
		{
			if (connection != null)
				return connection;
			try
			{
				connection = AppPaths.CreateConnection(GetFilePath(), inMemory);
				connection.Open();
			}
			catch (Exception ex)
			{
				connection = null;
				errorHandlers?.Invoke(ex);
				failedHandlers?.Invoke();
				throw;
			}

			openedAt = Clock.UtcNow;
			return connection;
		}

		private void Close(bool wait)
		{
			lock (sync)
			{
				foreach (CommandBase helper in helpers.Values)
					helper.Dispose();
				helpers.Clear();
				SqliteConnection closing = connection;
				connection = null;
				if (closing == null)
					return;
				if (!wait && connectionCloser != null)
				{
					connectionCloser(closing);
				}
				else
				{
					closing.Close();
					closing.Dispose();
				}
			}
		}

		/// <summary>
		/// The database held by one user while it is open: its times and its connection.
		/// </summary>
		public class StoreSession : IDisposable
		{
			private CachedDatabase database;

			internal StoreSession(CachedDatabase database)
			{
				this.database = database;
				Monitor.Enter(database.sync);
			}

			/// <summary>
			/// Closes the connection: at once when wait is set, else by the database's closer.
			/// </summary>
			public void CloseSession(bool wait)
			{
				database.Close(wait);
			}

			public DateTime GetOpenedAt()
			{
				return database.openedAt;
			}

			public void SetOpenedAt(DateTime value)
			{
				database.openedAt = value;
			}

			public DateTime GetCreatedAt()
			{
				return database.createdAt;
			}

			public void SetCreatedAt(DateTime value)
			{
				database.createdAt = value;
			}

			public DateTime GetLastUsed()
			{
				return database.lastUsed;
			}

			public void SetLastUsed(DateTime value)
			{
				database.lastUsed = value;
			}

			public void Dispose()
			{
				CachedDatabase held = Interlocked.Exchange(ref database, null);
				if (held != null)
					Monitor.Exit(held.sync);
			}
		}
	}
}
