/*
 * SessionStore keeps one monitoring session in SQLite databases, grouped in a file bucket that the
 * connection store finds by the session guid, and loads it back into a MonitoredSampleSet and a
 * Hosts table. Many reads and writes go through the bucket's oldest database, reached through a
 * lease that is disposed after each use. Sample queries instead visit every database covering a
 * time range and sort the merged result by timestamp. SaveSample stores a sample's hosts and route
 * at once but only queues the sample on AppPaths, and WriteSamples inserts queued batches, adding
 * gap rows where needed. Session fields live in memory and are pushed to the session row by
 * Refresh and the Update methods, while SyncSequences aligns per-database counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using AlertClient;
using App.Metrics;
using Caching;
using c;
using ErrorReporting;
using IcmpSockets;
using Lookups;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using SQLitePCL;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Persistence.Sqlite;
using Seldevel.Utils;

namespace DataAccess
{
    public partial class SessionStore : ISessionStore
    {
        /// <summary>
        /// Named lock taken by TryOpen. Cancel and the next TryOpen remove it from the field with
        /// Interlocked.Exchange before releasing it, so when both run at once only one of them gets
        /// the instance to release.
        /// </summary>
        public SessionLock activeLock;
        /// <summary>
        /// Schema levels that UpgradeSchema walks through in ascending order. A database below a
        /// level runs that level's step, and SchemaLevelFinal is the last level the upgrade writes.
        /// </summary>
        public const int SchemaLevelInitial = 1001;
        public const int SchemaLevelMigrated = 1004;
        public const int SchemaLevelIndexed = 1006;
        public const int SchemaLevelFinal = 1007;
        public static readonly int FinalSchemaLevel = SchemaLevelFinal;
        public static readonly int InitialSchemaLevel = SchemaLevelInitial;
        /// <summary>
        /// Filled once by the static constructor with seven entries, the last three marked locked.
        /// </summary>
        public static readonly List<SquadMetadata> Migrations;
        /// <summary>
        /// Filled once by the static constructor. Each string-table key is paired with the array of
        /// string-table names listed for it.
        /// </summary>
        public static readonly Dictionary<string, string[]> RequiredTables;
        /// <summary>
        /// Receives failures that this class catches and does not rethrow. ReportError adds session
        /// context to the exception first; the other call sites pass it straight through.
        /// </summary>
        private readonly Action<Exception> errorHandler;
        /// <summary>
        /// Receives non-fatal conditions: host rows cleaned up in ReadHosts, already-saved samples
        /// skipped by WriteSamples, and the notice raised by StopDownload.
        /// </summary>
        private readonly Action<Exception> warningHandler;
        /// <summary>
        /// Connection store that holds the session's buckets, the master database and the
        /// per-session mode flags that the Update and download methods mirror.
        /// </summary>
        protected Connections hostStore;
        /// <summary>
        /// Path and queue object: it supplies the error handlers, time ranges, database paths, the
        /// archive and the queue that SaveSample fills.
        /// </summary>
        protected AppPaths sessionStore;
        private bool isDisposed;
        /// <summary>
        /// Set by Cancel and not cleared in this class. The sample readers return what they have
        /// read so far once it is set, and QuerySamples stops visiting further databases.
        /// </summary>
        internal bool isCancelled;
        private int loadDepth;
        internal SessionCollector sessionLocks;
        private CollectorMode collectorMode;
        private long sessionId;
        private DynamicDnsMode dynamicDnsMode;
        private bool isLoaded;
        private long downloadStarted;
        private long remoteId;
        private string remoteKey;
        private bool isPersisted;
        private string displayName;
        private SessionPersistenceMode persistenceMode;
        private string origin;
        private string sessionGuid;
        private bool isInitialized;
        private bool hasChanges;
        /// <summary>
        /// Last sample passed to OnSampleSaved. CreateGapSample reads it so a gap row is not placed
        /// at or before a row that is already stored.
        /// </summary>
        private TimedEntry lastSample;

        /// <summary>
        /// Passed to PurgeRowsBatch when ReadRouteSamples removes the rows of routes whose stored
        /// hop count does not match.
        /// </summary>
        public event CompletionHandler Completed;

        /// <summary>
        /// Raised for each sample that WriteSamples stores, inside the write transaction and before
        /// it commits.
        /// </summary>
        public event Action<TimedEntry> SampleSaved;

        public event Action ProgressChanged;

        /// <summary>
        /// Throws when there is no connection store or it reports itself closed. Otherwise it
        /// returns true, so it acts as a guard and its result cannot be false.
        /// </summary>
        public bool EnsureOpen()
        {
            if (this.hostStore == null || !this.hostStore.IsOpen())
                throw new Exception(StringTable.DecodedString273());
            return true;
        }

        /// <summary>
        /// The error handlers are bound before the id and guid are set. The SessionCollector
        /// receives the same handler, this instance and the connection store, so it shares this
        /// store's state.
        /// </summary>
        public SessionStore(AppPaths paths, Connections connections, string sessionGuid = "", long sessionId = 0L)
        {
            // Only the calling thread is changed. string.Format calls in this class that put
            // numbers into SQL text use the current culture, so on this thread they get invariant
            // formatting whatever the user's locale.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            this.errorHandler = paths.ReportError;
            this.warningHandler = paths.ReportWarning;
            this.SetSessionId(sessionId);
            this.SetSessionGuid(sessionGuid);
            this.sessionStore = paths;
            this.hostStore = connections;
            this.sessionLocks = new SessionCollector(this.errorHandler, this, connections);
        }

        public int GetLoadDepth()
        {
            return this.loadDepth;
        }

        private void SetLoadDepth(int value)
        {
            this.loadDepth = value;
        }

        public ISessionCollector GetSessionLocks()
        {
            return this.sessionLocks;
        }

        public CollectorMode GetCollectorMode()
        {
            return this.collectorMode;
        }

        public void SetCollectorMode(CollectorMode value)
        {
            this.collectorMode = value;
        }

        public long GetSessionId()
        {
            return this.sessionId;
        }

        public void SetSessionId(long value)
        {
            this.sessionId = value;
        }

        public DynamicDnsMode GetDynamicDnsMode()
        {
            return this.dynamicDnsMode;
        }

        public void AssignDynamicDnsMode(DynamicDnsMode value)
        {
            this.dynamicDnsMode = value;
        }

        public bool IsLoaded()
        {
            return this.isLoaded;
        }

        public void SetLoaded(bool value)
        {
            this.isLoaded = value;
        }

        /// <summary>
        /// A session counts as started once its id is positive. Delete resets the id to 0, so a
        /// deleted session reads as not started again, and the write methods that check this then
        /// skip or throw.
        /// </summary>
        public bool HasStarted()
        {
            return this.GetSessionId() > 0L;
        }

        public long GetDownloadStarted()
        {
            return this.downloadStarted;
        }

        public void SetDownloadStarted(long value)
        {
            this.downloadStarted = value;
        }

        public long GetRemoteId()
        {
            return this.remoteId;
        }

        public void SetRemoteId(long value)
        {
            this.remoteId = value;
        }

        public string GetRemoteKey()
        {
            return this.remoteKey;
        }

        public void SetRemoteKey(string value)
        {
            this.remoteKey = value;
        }

        public bool IsPersisted()
        {
            return this.isPersisted;
        }

        public void SetPersisted(bool value)
        {
            this.isPersisted = value;
        }

        public string GetDisplayName()
        {
            return this.displayName;
        }

        public void SetDisplayName(string value)
        {
            this.displayName = value;
        }

        public SessionPersistenceMode GetPersistenceMode()
        {
            return this.persistenceMode;
        }

        private void AssignPersistenceMode(SessionPersistenceMode value)
        {
            this.persistenceMode = value;
        }

        public string GetOrigin()
        {
            return this.origin;
        }

        public void SetOrigin(string value)
        {
            this.origin = value;
        }

        public string GetSessionGuid()
        {
            return this.sessionGuid;
        }

        public void SetSessionGuid(string value)
        {
            this.sessionGuid = value;
        }

        public bool IsInitialized()
        {
            return this.isInitialized;
        }

        public void SetInitialized(bool value)
        {
            this.isInitialized = value;
        }

        public bool HasChanges()
        {
            return this.hasChanges;
        }

        public void SetHasChanges(bool value)
        {
            this.hasChanges = value;
        }

        /// <summary>
        /// Adds the session guid, display name, oldest database path and collector mode to the
        /// exception's Data, plus origin and remote key when they are set. Data.Add throws on a key
        /// already present, so an exception reported a second time stops at its first duplicate
        /// key. The catch swallows that and any storage failure, which keeps whatever entries were
        /// added before it and never hides the original exception.
        /// </summary>
        private void AddExceptionContext(Exception exception)
        {
            try
            {
                exception.Data.Add(StringTable.DecodedString141(), this.GetSessionGuid());
                exception.Data.Add(StringTable.DecodedString274(), this.GetDisplayName());
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    // The bucket may hold no database, so the path entry may be null rather than
                    // failing.
                    exception.Data.Add(StringTable.DecodedString275(), lease.Oldest?.GetFilePath());
                }

                exception.Data.Add(StringTable.DecodedString144(), this.GetCollectorMode());
                if (!string.IsNullOrEmpty(this.GetOrigin()))
                    exception.Data.Add(StringTable.DecodedString145(), this.GetOrigin());
                if (!string.IsNullOrEmpty(this.GetRemoteKey()))
                    exception.Data.Add(StringTable.DecodedString148(), this.GetRemoteKey());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Context is added before the handler runs, so the handler already sees the Data entries.
        /// </summary>
        private void ReportError(Exception exception)
        {
            this.AddExceptionContext(exception);
            this.errorHandler?.Invoke(exception);
        }

        /// <summary>
        /// True when the session has an origin but no remote key yet. For example, origin set with
        /// remote key null gives true; both set, or origin empty, gives false.
        /// </summary>
        public bool HasPendingSave()
        {
            return !string.IsNullOrEmpty(this.GetOrigin()) && string.IsNullOrEmpty(this.GetRemoteKey());
        }

        /// <summary>
        /// Sets the cancel flag first so the sample readers stop at their next row. It then
        /// releases the named lock and closes the session of each non-temporary database in the
        /// bucket, passing true. Temporary-mode databases are left open.
        /// </summary>
        public void Cancel()
        {
            this.isCancelled = true;
            Interlocked.Exchange(ref this.activeLock, null)?.Release();
            this.activeLock = null;
            // Unlike GetStorage, this uses GetBucket and does not throw a descriptive exception
            // when the guid has no bucket.
            using (FileBucket.BucketLease lease = this.hostStore.GetBucket(this.GetSessionGuid()).Open())
            {
                foreach (CachedDatabase database in lease)
                {
                    if (!database.IsTemporaryMode())
                        using (CachedDatabase.StoreSession session = database.OpenSession())
                            session.CloseSession(true);
                }
            }
        }

        /// <summary>
        /// Marks the store disposed through OnDisposing, then closes only the oldest database's
        /// session, passing false, where Cancel passes true for every non-temporary database. A
        /// bucket with no database skips the close.
        /// </summary>
        public void Close()
        {
            this.OnDisposing(true);
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                if (lease.Oldest != null)
                    using (CachedDatabase.StoreSession session = lease.Oldest.OpenSession())
                    {
                        session.CloseSession(false);
                    }
            }
        }

        /// <summary>
        /// Passes WriteSessionRow as the write callback, so the session row is written in its own
        /// transaction on database's write connection.
        /// </summary>
        internal void UpdateSessionRow(CachedDatabase database)
        {
            database.ExecuteWrite(this.WriteSessionRow);
        }

        /// <summary>
        /// Writes the session row to the oldest database first. It then upserts each optional value
        /// only when it carries data: empty strings and zero numbers are skipped, so an unset field
        /// never overwrites a value stored earlier.
        /// </summary>
        public void Refresh()
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                CachedDatabase database = lease.Oldest;
                this.UpdateSessionRow(database);

                if (!string.IsNullOrEmpty(this.GetRemoteKey()))
                    SqliteExtensions.UpsertKeyValue(database, this.GetSessionId(), StringTable.DecodedString148(), (object)this.GetRemoteKey());
                if (!string.IsNullOrEmpty(this.GetOrigin()))
                    SqliteExtensions.UpsertKeyValue(database, this.GetSessionId(), StringTable.DecodedString145(), (object)this.GetOrigin());
                if (this.GetDownloadStarted() != 0L)
                    SqliteExtensions.UpsertKeyValue(database, this.GetSessionId(), StringTable.DecodedString146(), (object)this.GetDownloadStarted());
                if (this.GetRemoteId() != 0L)
                    SqliteExtensions.UpsertKeyValue(database, this.GetSessionId(), StringTable.DecodedString147(), (object)this.GetRemoteId());
            }
        }

        /// <summary>
        /// Runs Refresh and SaveTargetHost once per instance, guarded by the initialized flag. The
        /// flag is set only after both succeed, so a failure leaves the store uninitialized and the
        /// next call tries again. SaveRoute and SaveSample pass check as !IsInitialized, so the
        /// open check here is only repeated before initialization.
        /// </summary>
        public bool EnsureInitialized(MonitoredSampleSet collector, Hosts hosts, bool check = true)
        {
            if (check && !this.EnsureOpen())
                return false;
            if (!this.IsInitialized())
            {
                this.Refresh();
                this.SaveTargetHost(hosts);
                this.SetInitialized(true);
            }

            return true;
        }

        /// <summary>
        /// Optionally takes the named lock, then loads the session row into the fields through
        /// ReadSessionRow: first from the master database by session id, then from the bucket's
        /// oldest database. Returns false when neither has a row and throws
        /// SessionAlreadyInUseException when the lock cannot be had.
        /// </summary>
        public bool TryOpen(string lockName, bool acquireLock = true)
        {
            if (acquireLock)
            {
                // A lock from an earlier call is released before a new one is taken, so calling
                // TryOpen again does not hold two locks.
                Interlocked.Exchange(ref this.activeLock, null)?.Release();
                // Both paths use the same string-table prefix before lockName, so two stores
                // opening the same name meet on the same lock.
                if (!SessionLock.TryOpenExisting(StringTable.DecodedString276() + lockName, out this.activeLock))
                    this.activeLock = new SessionLock(1, 1, StringTable.DecodedString276() + lockName);
                // Waits at most 50 ms. On timeout the field is cleared so Cancel and later calls
                // have nothing to release, and the caller gets the exception.
                if (!this.activeLock.Wait(50))
                {
                    this.activeLock = null;
                    throw new SessionAlreadyInUseException(StringTable.DecodedString277());
                }
            }

            // The primary query has the session id formatted into its text. The fallback text
            // takes no id and is used against a non-temporary oldest database.
            string primaryQuery = string.Format(StringTable.DecodedString278(), this.GetSessionId());
            string fallbackQuery = StringTable.DecodedString279();
            bool found = false;
            this.hostStore.GetMaster().ExecuteRead(connection =>
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = primaryQuery;
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            this.ReadSessionRow(reader);
                            found = true;
                        }
                    }
                }
            });
            // A row in the master database ends the search, so the bucket is not opened at all.
            if (found)
                return true;

            // Reached only when the master has no row. The oldest database may be null, in which
            // case the read is skipped and found stays false.
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                CachedDatabase database = lease.Oldest;
                database?.ExecuteRead(connection =>
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // Temporary-mode databases are filtered by the session id, like the
                        // master; other databases use the fallback text.
                        if (database.IsTemporaryMode())
                            command.CommandText = primaryQuery;
                        else
                            command.CommandText = fallbackQuery;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                this.ReadSessionRow(reader);
                                found = true;
                            }
                        }
                    }
                });
            }

            if (found)
                return true;
            return false;
        }

        /// <summary>
        /// Reads the stored schema version, has CheckSchemaVersion compare it with
        /// FinalSchemaLevel, and then applies each pending step in its own write. The local version
        /// advances after each step, so a database at 1004 runs only the 1006 and 1007 steps, and
        /// one at 1007 runs none.
        /// </summary>
        public static void UpgradeSchema(CachedDatabase database)
        {
            int version = -1;
            database.ExecuteRead(connection =>
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = StringTable.LookupText493();
                    version = Convert.ToInt32(command.ExecuteScalar());
                }
            });
            // Kept because the last step depends on the level the database had before any step
            // ran, not on the level reached through the earlier steps.
            int originalVersion = version;
            SqliteExtensions.CheckSchemaVersion(database, FinalSchemaLevel, version);
            // A failure in this first step goes to the error handler of the active store
            // registered under the database's alias, if any, and is otherwise swallowed. The
            // version then stays below 1001 and the later steps still run.
            if (version < SchemaLevelInitial)
            {
                try
                {
                    database.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.LookupText673();
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            // The new level is set inside the same transaction as the first
                            // command, so both commit together or neither does.
                            SqliteExtensions.SetSchemaVersion(connection, SchemaLevelInitial);
                            transaction.Commit();
                            version = SchemaLevelInitial;
                        }
                    });
                }
                catch (Exception ex)
                {
                    SessionStore store;
                    // TryGetValue leaves store null when no store is registered under the alias,
                    // and the error is then dropped.
                    AppPaths.GetActiveStores().TryGetValue(database.GetAlias(), out store);
                    if (store != null)
                        store.errorHandler?.Invoke(ex);
                }
            }

            if (version < SchemaLevelMigrated)
            {
                database.ExecuteWrite(connection =>
                {
                    // PurgeRows runs before the transaction opens and gets no completion callback;
                    // only the level change is inside the transaction.
                    SqliteExtensions.PurgeRows(connection, (CompletionHandler)null);
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        SqliteExtensions.SetSchemaVersion(connection, SchemaLevelMigrated);
                        transaction.Commit();
                        version = SchemaLevelMigrated;
                    }
                });
            }

            // Step to 1006: after the first command, the highest value returned by the second is
            // appended to the third command's text, with 0 as the fallback for an empty result.
            if (version < SchemaLevelIndexed)
            {
                database.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.LookupText674();
                        command.ExecuteNonQuery();
                        command.CommandText = StringTable.LookupText675();
                        // The value is fixed at migration time by being written into the statement
                        // text rather than being bound as a parameter.
                        long highest = ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L);
                        command.CommandText = StringTable.LookupText676() + highest.ToString();
                        command.ExecuteNonQuery();
                        SqliteExtensions.SetSchemaVersion(connection, SchemaLevelIndexed);
                        transaction.Commit();
                        version = SchemaLevelIndexed;
                    }

                    SqliteExtensions.SetSchemaVersion(connection, SchemaLevelIndexed);
                });
            }

            if (version < SchemaLevelFinal)
            {
                database.ExecuteWrite(connection =>
                {
                    // The cleanup runs only for databases that were already at 1006 or later when
                    // the upgrade began. A database that reached 1006 in this same call only gets
                    // level 1007 written.
                    if (originalVersion >= SchemaLevelIndexed)
                    {
                        long removed;
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.LookupText677();
                            removed = command.ExecuteNonQuery();
                            transaction.Commit();
                        }

                        // The follow-up command runs only when the cleanup removed more than 1000
                        // rows, and it runs outside the transaction. For example, 1500 removed
                        // rows trigger it and 800 do not.
                        if (removed > 1000L)
                        {
                            try
                            {
                                using (SqliteCommand command = connection.CreateCommand())
                                {
                                    command.CommandText = StringTable.LookupText678();
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure of the follow-up command is only written to the
                                // console with the removed count, and level 1007 is still written
                                // after it.
                                Console.WriteLine(string.Format(StringTable.LookupText679(), removed, ex.Message));
                            }
                        }
                    }

                    SqliteExtensions.SetSchemaVersion(connection, SchemaLevelFinal);
                });
            }
        }

        public void RaiseProgress()
        {
            this.ProgressChanged?.Invoke();
        }

        /// <summary>
        /// Only sets the persisted flag. No connection, lock or bucket is touched.
        /// </summary>
        public void Disconnect()
        {
            this.SetPersisted(true);
        }

        /// <summary>
        /// Idempotent: the first call sets the disposed flag and later calls return at once.
        /// </summary>
        protected virtual void OnDisposing(bool disposing)
        {
            if (this.isDisposed)
                return;
            this.isDisposed = true;
        }

        /// <summary>
        /// A collector counts as empty only while both bounds still hold their sentinel values,
        /// FirstSampleTime at MaxValue and LastSampleTime at MinValue. If either one moves, this
        /// returns true.
        /// </summary>
        private bool HasData(MonitoredSampleSet collector)
        {
            return collector.FirstSampleTime != DateTime.MaxValue || collector.LastSampleTime != DateTime.MinValue;
        }

        /// <summary>
        /// Maps a session row by column position: id, persistence mode, display name, dynamic DNS
        /// mode, remote key, origin, download start, collector mode, remote id and loaded flag.
        /// Both TryOpen queries must return the columns in this order. Nullable columns fall back
        /// to null, 0 or false.
        /// </summary>
        private void ReadSessionRow(SqliteDataReader reader)
        {
            this.SetSessionId(reader.GetInt64(0));
            // The persistence mode is read as a boxed long. A null or any other type yields mode
            // 0.
            this.AssignPersistenceMode((SessionPersistenceMode)(int)(reader.GetValue(1) as long?).GetValueOrDefault());
            this.SetDisplayName(reader.GetString(2));
            this.AssignDynamicDnsMode((DynamicDnsMode)reader.GetInt32(3));
            this.SetRemoteKey(reader.IsDBNull(4) ? null : reader.GetString(4));
            this.SetOrigin(reader.IsDBNull(5) ? null : reader.GetString(5));
            this.SetDownloadStarted(reader.IsDBNull(6) ? 0L : reader.GetInt64(6));
            // The value is narrowed to a byte before the enum cast, so only its low eight bits are
            // kept.
            this.SetCollectorMode((CollectorMode)(byte)reader.GetInt32(7));
            this.SetRemoteId(reader.IsDBNull(8) ? 0L : reader.GetInt64(8));
            this.SetLoaded(!reader.IsDBNull(9) && reader.GetBoolean(9));
        }

        /// <summary>
        /// Reads hosts, every route and every sample of the session's time range in one read on the
        /// oldest database, merges the samples and checks that a target host was found. The out
        /// values are the range GetTimeRange returned inside the callback.
        /// </summary>
        [Obsolete("Can take a while to complete, use LoadPartial instead")]
        public void LoadAll(MonitoredSampleSet collector, Hosts hosts, out DateTime start, out DateTime end)
        {
            DateTime first = DateTime.MinValue;
            DateTime last = DateTime.MaxValue;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(connection =>
                {
                    this.GetTimeRange(out first, out last);
                    this.ReadHosts(collector, hosts, connection);
                    this.ReadAllRoutes(collector, hosts, connection);
                    // Passes 0 as limit and direction and -1 as filter, so no database in the
                    // range gets a positive limit.
                    List<TimedEntry> samples = this.QuerySamples(collector, hosts, first, last, 0, 0, -1, false);
                    this.MergeSamples(collector, samples);
                    this.EnsureTargetHost(hosts);
                });
            }

            start = first;
            end = last;
        }

        /// <summary>
        /// Lighter than LoadAll: only the hosts are read, and in Local mode the highest stored
        /// route id is passed to the route store. Samples and routes are not read here. The out
        /// range comes from AppPaths before the database is touched.
        /// </summary>
        public void Load(MonitoredSampleSet collector, Hosts hosts, out DateTime start, out DateTime end)
        {
            this.GetTimeRange(out start, out end);
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            using (collector.BeginOperation(StringTable.DecodedString280()))
            {
                lease.Oldest.ExecuteRead(connection =>
                {
                    this.ReadHosts(collector, hosts, connection);
                    if (this.GetCollectorMode() == CollectorMode.Local)
                        this.ReadMaxRouteId(collector, hosts, connection);
                });
                // EnsureTargetHost runs after the read callback has finished, so a possible
                // session removal and its exception happen outside the database call.
                this.EnsureTargetHost(hosts);
            }
        }

        /// <summary>
        /// Prepares a database before registering it. A sealed database is skipped entirely.
        /// Otherwise it is brought up to date from the oldest database, cleared by
        /// ClearSessionSamples, and has its counters raised again after the clear, and only then is
        /// it handed to the connection store.
        /// </summary>
        public void Attach(CachedDatabase database)
        {
            if (database.IsSealedFlag())
                return;
            this.Synchronize(database, false);
            this.ClearSessionSamples(database);
            this.SyncSequences(database);
            this.hostStore.Register(database);
        }

        /// <summary>
        /// Looks up the session's bucket without creating one and throws with the guid appended
        /// when there is none. Many methods reach the oldest database through this.
        /// </summary>
        internal FileBucket GetStorage()
        {
            FileBucket bucket = this.hostStore.FindBucket(this.GetSessionGuid());
            if (bucket == null)
                throw new Exception(StringTable.DecodedString281() + this.GetSessionGuid());
            return bucket;
        }

        /// <summary>
        /// Copies data from the bucket's oldest database into target when target is behind it or
        /// force is set. Nothing happens when the bucket has no database or target is that oldest
        /// database. A read on the source stays open around the write on target, and counters are
        /// aligned afterwards even when no copy was needed.
        /// </summary>
        public void Synchronize(CachedDatabase target, bool force = false)
        {
            CachedDatabase source;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                source = lease.Oldest;
                // The lease is released before the copy; only the reference to the oldest database
                // is kept.
                if (source == null || ReferenceEquals(source, target))
                    return;
            }

            source.ExecuteRead(sourceConnection =>
            {
                target.ExecuteWrite(connection =>
                {
                    // The check runs inside target's write callback, so it is made under the same
                    // write as the copy.
                    if (!target.IsBehind(source) && !force)
                        return;
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // The source path goes into the command text after a string-table
                        // replacement. Then the three copy statements run in one transaction, and
                        // a closing command runs once it commits.
                        command.CommandText = StringTable.DecodedString134() + source.GetFilePath().Replace(StringTable.DecodedString78(), StringTable.DecodedString135()) + StringTable.DecodedString136();
                        command.ExecuteNonQuery();
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        using (SqliteCommand copy = connection.CreateCommand())
                        {
                            copy.CommandText = StringTable.LookupText680();
                            copy.ExecuteNonQuery();
                            copy.CommandText = StringTable.LookupText681();
                            copy.ExecuteNonQuery();
                            copy.CommandText = StringTable.LookupText682();
                            copy.ExecuteNonQuery();
                            transaction.Commit();
                        }

                        command.CommandText = StringTable.DecodedString175();
                        command.ExecuteNonQuery();
                    }

                    // Target takes over the source's state only after the copied rows have been
                    // committed.
                    target.CopyStateFrom(source);
                });
            });
            this.SyncSequences(target);
        }

        /// <summary>
        /// Runs a command on target that gets the oldest database's version appended to its text,
        /// in a transaction, between an opening and a closing command that name the oldest file. A
        /// target that shares the oldest database's data source is refused with an exception, so
        /// the oldest database is never run against itself.
        /// </summary>
        public void ClearSessionSamples(CachedDatabase target)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(sourceConnection =>
                {
                    target.ExecuteWrite(connection =>
                    {
                        // Compared by DataSource rather than by reference, so two objects over the
                        // same file are also caught.
                        if (sourceConnection.DataSource == connection.DataSource)
                            throw new Exception(StringTable.LookupText683());
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.DecodedString134() + lease.Oldest.GetFilePath().Replace(StringTable.DecodedString78(), StringTable.DecodedString135()) + StringTable.DecodedString136();
                            command.ExecuteNonQuery();
                        }

                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            using (SqliteCommand command = connection.CreateCommand())
                            {
                                command.CommandText = StringTable.LookupText684() + lease.Oldest.GetVersion().ToString();
                                command.ExecuteNonQuery();
                            }

                            transaction.Commit();
                        }

                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.DecodedString175();
                            command.ExecuteNonQuery();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Stores value under name. ReadSequence picks between two command texts: a result of 0 (no
        /// row, null or zero) selects the first, anything else the second. ReadSequence clears its
        /// own parameters, so this command starts with an empty parameter list.
        /// </summary>
        internal void WriteSequence(SqliteCommand command, string name, long value)
        {
            long current = this.ReadSequence(command, name);
            if (current == 0L)
                command.CommandText = StringTable.DecodedString282();
            else
                command.CommandText = StringTable.DecodedString283();
            command.Parameters.AddWithValue(StringTable.DecodedString23(), value);
            command.Parameters.AddWithValue(StringTable.DecodedString31(), name);
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        }

        /// <summary>
        /// Returns the stored counter for name, or 0 when there is no row or the value is null. The
        /// parameters are cleared before returning so the caller can reuse the same command object.
        /// </summary>
        private long ReadSequence(SqliteCommand command, string name)
        {
            command.CommandText = StringTable.DecodedString284();
            command.Parameters.AddWithValue(StringTable.DecodedString285(), name);
            object result = command.ExecuteScalar();
            command.Parameters.Clear();
            return ScalarConverter.ToValue<long>(result, 0L);
        }

        /// <summary>
        /// Increments the named counter and returns the new value: a stored 41 becomes 42 and 42 is
        /// returned, and a counter with no row yields 1. The read and the write share one command
        /// inside a single QueryRead call.
        /// </summary>
        public long NextSequence(CachedDatabase database, string name)
        {
            return database.QueryRead(connection =>
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    long current = this.ReadSequence(command, name);
                    this.WriteSequence(command, name, current + 1L);
                    return current + 1L;
                }
            });
        }

        /// <summary>
        /// For four counters, takes the larger of a value computed from the oldest database's
        /// tables and its stored counter, then raises target's counter to that value when target's
        /// is lower, all in one transaction. For example, source max 120 with stored counter 100
        /// gives 120: a target at 90 is raised to 120, and a target at 150 is left alone.
        /// </summary>
        public void SyncSequences(CachedDatabase target)
        {
            long firstSequence = -1L;
            long secondSequence = -1L;
            long sampleSequence = -1L;
            long exceptionSequence = -1L;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(connection =>
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.LookupText685();
                        // Each line reuses the same command; ReadSequence overwrites the text and
                        // clears the parameters before the next line sets its own text.
                        firstSequence = Math.Max(ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L), this.ReadSequence(command, StringTable.DecodedString319()));
                        command.CommandText = StringTable.LookupText686();
                        secondSequence = Math.Max(ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L), this.ReadSequence(command, StringTable.DecodedString324()));
                        command.CommandText = StringTable.LookupText687();
                        sampleSequence = Math.Max(ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L), this.ReadSequence(command, StringTable.DecodedString2()));
                        command.CommandText = StringTable.LookupText688();
                        exceptionSequence = Math.Max(ScalarConverter.ToValue<long>(command.ExecuteScalar(), 0L), this.ReadSequence(command, StringTable.DecodedString311()));
                    }
                });
                target.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            // Values of 0 or less, including the -1 start when nothing was read,
                            // are never written, so a counter is never lowered to them.
                            if (firstSequence > 0L)
                            {
                                long current = this.ReadSequence(command, StringTable.DecodedString319());
                                if (current < firstSequence)
                                    this.WriteSequence(command, StringTable.DecodedString319(), firstSequence);
                            }

                            if (secondSequence > 0L)
                            {
                                long current = this.ReadSequence(command, StringTable.DecodedString324());
                                if (current < secondSequence)
                                    this.WriteSequence(command, StringTable.DecodedString324(), secondSequence);
                            }

                            if (sampleSequence > 0L)
                            {
                                long current = this.ReadSequence(command, StringTable.DecodedString2());
                                if (current < sampleSequence)
                                    this.WriteSequence(command, StringTable.DecodedString2(), sampleSequence);
                            }

                            if (exceptionSequence > 0L)
                            {
                                long current = this.ReadSequence(command, StringTable.DecodedString311());
                                if (current < exceptionSequence)
                                    this.WriteSequence(command, StringTable.DecodedString311(), exceptionSequence);
                            }
                        }

                        transaction.Commit();
                    }
                });
            }
        }

        /// <summary>
        /// Same reads as Load without the time range, done while a session on the oldest database
        /// is held open. EnsureTargetHost runs after the session is closed.
        /// </summary>
        public void LoadHosts(MonitoredSampleSet collector, Hosts hosts)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            using (collector.BeginOperation(StringTable.DecodedString286()))
            {
                using (CachedDatabase.StoreSession session = lease.Oldest.OpenSession())
                {
                    lease.Oldest.ExecuteRead(connection =>
                    {
                        this.ReadHosts(collector, hosts, connection);
                        if (this.GetCollectorMode() == CollectorMode.Local)
                            this.ReadMaxRouteId(collector, hosts, connection);
                    });
                }

                this.EnsureTargetHost(hosts);
            }
        }

        /// <summary>
        /// Adds samples to the collector's timeline ahead of what is loaded. It relies on samples
        /// being sorted by time, as QuerySamples returns them, because only the last element is
        /// compared. An ArgumentException from AddRange goes to the error handler, and it
        /// propagates when there is no handler because the filter is then false.
        /// </summary>
        public void MergeSamples(MonitoredSampleSet collector, List<TimedEntry> samples)
        {
            using (collector.BeginOperation(StringTable.DecodedString287()))
            {
                if (samples.Count > 0)
                {
                    // Trailing samples at or after the timeline's first key are dropped. Example:
                    // timeline starts at 10:05 and samples are 10:00, 10:03, 10:05 and 10:07; the
                    // last two are removed and 10:00 and 10:03 are merged. If every sample is
                    // dropped, the method returns and the timeline is untouched.
                    while (collector.Timeline.Count > 0 && DateTimeExtensions.ToUnixTime(samples[samples.Count - 1].Timestamp) >= DateTimeExtensions.ToUnixTime(collector.Timeline.Keys[0]))
                    {
                        samples.RemoveAt(samples.Count - 1);
                        if (samples.Count == 0)
                            return;
                    }

                    // Walking backwards lets RemoveAt run without shifting indexes still to be
                    // visited. Of two equal timestamps, the later index is removed.
                    for (int index = samples.Count - 1; index >= 1; --index)
                    {
                        if (samples[index].Timestamp == samples[index - 1].Timestamp)
                            samples.RemoveAt(index);
                    }

                    try
                    {
                        collector.Timeline.AddRange(samples);
                    }
                    catch (ArgumentException ex) when (this.errorHandler != null)
                    {
                        this.errorHandler?.Invoke(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException with the display name when loading found no target
        /// host. When the bucket holds exactly one database, the session is first removed from
        /// AppPaths.
        /// </summary>
        private void EnsureTargetHost(Hosts hosts)
        {
            if (hosts.TargetHost == null)
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    if (lease.Count == 1)
                        this.sessionStore.RemoveSession(this.GetSessionGuid());
                    throw new ArgumentOutOfRangeException(StringTable.DecodedString288() + this.GetDisplayName());
                }
            }
        }

        /// <summary>
        /// Returns samples with versions from firstId to lastId, ordered by version. It works out
        /// which parts of that range lie outside the versions already in the timeline and queries
        /// only those, over every database of the session. When nothing is missing, it returns the
        /// pinned, stored samples in the range from the timeline instead.
        /// </summary>
        public TimedEntry[] LoadSampleRange(MonitoredSampleSet collector, Hosts hosts, long firstId, long lastId, int depth)
        {
            List<TimedEntry> loaded = new List<TimedEntry>();
            List<(long, long)> missing = new List<(long, long)>();
            // An empty timeline makes the whole requested range missing.
            if (!collector.Timeline.Any())
            {
                missing.Add((firstId, lastId));
            }
            else
            {
                // Example: timeline versions 50 to 80 and a request for 40 to 100 give missing
                // ranges (40, 49) and (81, 100). Versions of 0 or less are ignored for the lower
                // bound; if none remain, the lower bound equals firstId and no lower range is
                // added.
                long lowest = collector.Timeline.Values.Where(sample => sample.Version > 0L).Select(sample => sample.Version).DefaultIfEmpty(firstId).Min();
                if (lowest > firstId)
                    missing.Add((firstId, lowest - 1L));
                // The upper bound uses every version, including unsaved ones at 0 or below.
                long highest = collector.Timeline.Values.Max(sample => sample.Version);
                if (lastId > highest)
                    missing.Add((highest + 1L, lastId));
            }

            if (missing.Any())
            {
                List<CachedDatabase> databases = this.hostStore.GetDatabases(this.GetSessionGuid(), DateTime.MinValue, DateTime.MaxValue);
                foreach (CachedDatabase database in databases)
                {
                    database.ExecuteRead(connection =>
                    {
                        foreach ((long, long) range in missing)
                        {
                            // Each missing range runs one query per database, with the session id,
                            // the range bounds and depth bound to the helper's parameters, and the
                            // rows are read as route samples.
                            InsertCommand command = database.GetOrCreateHelper<InsertCommand>(true);
                            command.IdParameter.Value = this.GetSessionId();
                            command.NameParameter.Value = range.Item1;
                            command.DescriptionParameter.Value = range.Item2;
                            command.SortOrderParameter.Value = depth;
                            using (IRecordReader reader = command.Execute())
                            {
                                loaded.AddRange(this.ReadRouteSamples(connection, (IDataReader)reader, collector, hosts, -1).ToArray());
                            }
                        }
                    });
                }
            }
            else
                loaded.AddRange(collector.Timeline.Values
                                         .Where(sample => sample.IsPinned && sample.Version > 0L && sample.Version >= firstId && !(sample.Version > lastId))
                                         .ToArray());

            // Rows from several databases can repeat a version. After sorting, later duplicates
            // are set to null and filtered out, so each version appears once.
            List<TimedEntry> ordered = loaded.OrderBy(sample => sample.Version).ToList();
            int duplicates = 0;
            for (int index = ordered.Count - 1; index > 0; --index)
            {
                if (ordered[index].Version == ordered[index - 1].Version)
                {
                    ordered[index] = null;
                    ++duplicates;
                }
            }

            if (duplicates > 0)
                ordered = ordered.Where(sample => sample != null).ToList();
            return ordered.ToArray();
        }

        /// <summary>
        /// Queries the range with 2 as the limit argument, then checks that at least one sample is
        /// at or after start and at least one is before end. If either is missing, it returns an
        /// empty list; otherwise it returns the whole list unchanged, samples outside the range
        /// included.
        /// </summary>
        public List<TimedEntry> LoadSamples(MonitoredSampleSet collector, Hosts hosts, DateTime start, DateTime end)
        {
            List<TimedEntry> samples = this.QuerySamples(collector, hosts, start, end, 2, 0, -1, false);
            int firstIndex = -1;
            for (int index = 0; index < samples.Count; ++index)
            {
                if (samples[index].Timestamp >= start)
                {
                    firstIndex = index;
                    break;
                }
            }

            int lastIndex = -1;
            for (int index = samples.Count - 1; index >= 0; --index)
            {
                if (samples[index].Timestamp < end)
                {
                    lastIndex = index;
                    break;
                }
            }

            return firstIndex == -1 || lastIndex == -1 ? new List<TimedEntry>() : samples;
        }

        public void GetTimeRange(out DateTime start, out DateTime end)
        {
            this.sessionStore.GetTimeRange(out start, out end, this.GetSessionGuid());
        }

        /// <summary>
        /// Each value in the first column is multiplied by the interval in milliseconds before
        /// FromUnixTime. With a 60-second interval, a value of 5 becomes FromUnixTime(300000). The
        /// interval is formatted into the query text, and only temporary-mode databases also get
        /// the session id bound.
        /// </summary>
        public List<DateTime> GetTimestamps(CachedDatabase database, DateTime start, DateTime end, TimeSpan interval)
        {
            string query = database.IsTemporaryMode()
                ? string.Format(StringTable.DecodedString289(), (long)interval.TotalMilliseconds)
                : string.Format(StringTable.DecodedString290(), (long)interval.TotalMilliseconds);
            return database.QueryRead(connection =>
            {
                List<DateTime> timestamps = new List<DateTime>();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    if (database.IsTemporaryMode())
                        command.Parameters.AddWithValue(StringTable.LookupText594(), this.GetSessionId());
                    command.Parameters.AddWithValue(StringTable.LookupText690(), DateTimeExtensions.ToUnixTime(start));
                    command.Parameters.AddWithValue(StringTable.LookupText691(), DateTimeExtensions.ToUnixTime(end));
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            timestamps.Add(DateTimeExtensions.FromUnixTime(reader.GetInt64(0) * (long)interval.TotalMilliseconds));
                    }
                }

                return timestamps;
            });
        }

        /// <summary>
        /// Reads routes from the oldest database with limit formatted into the query text. Routes
        /// already in the collector's store are reused; others are created unstable, added to the
        /// store, and have their stored FirstSeen read or, when it is null, written back. The hops
        /// of every listed route are then read and the route marked stable.
        /// </summary>
        public List<CachedEntry> LoadRoutes(MonitoredSampleSet collector, Hosts hosts, int limit)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                return lease.Oldest.QueryRead(connection =>
                {
                    List<CachedEntry> routes = new List<CachedEntry>();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        if (lease.Oldest.IsTemporaryMode())
                            command.CommandText = string.Format(StringTable.LookupText692(), this.GetSessionId(), limit);
                        else
                            command.CommandText = string.Format(StringTable.LookupText693(), limit);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                long routeId = reader.GetInt64(0);
                                // Routes found in the store are also listed and get their hops
                                // read again in the second loop.
                                CachedEntry route = collector.SampleStore.FindById(routeId);
                                if (route == null)
                                {
                                    int hash = reader.GetInt32(1);
                                    route = new CachedEntry();
                                    route.IsStable = false;
                                    route.Id = routeId;
                                    route.Hash = hash;
                                    // When the first-seen column is null, the route is added first
                                    // and WriteRouteFirstSeen then stores the FirstSeen value the
                                    // new route holds.
                                    if (!reader.IsDBNull(2))
                                    {
                                        route.FirstSeen = reader.GetInt64(2);
                                        collector.SampleStore.TryAdd(route);
                                    }
                                    else
                                    {
                                        collector.SampleStore.TryAdd(route);
                                        this.WriteRouteFirstSeen(connection, route);
                                    }
                                }

                                routes.Add(route);
                            }
                        }

                        // Hop reads wait until the route reader is disposed, because the same
                        // command object is reused for each route's hop query.
                        foreach (CachedEntry route in routes)
                        {
                            command.CommandText = string.Format(StringTable.DecodedString301(), route.Id);
                            using (SqliteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                    this.ReadRouteHop(reader, hosts, route);
                            }

                            route.IsStable = true;
                        }
                    }

                    return routes;
                });
            }
        }

        /// <summary>
        /// Builds one route from its row and its hop rows, adds it to the collector's store and
        /// returns it. It returns null without touching the store when the route row does not
        /// exist.
        /// </summary>
        public CachedEntry LoadRoute(MonitoredSampleSet collector, Hosts hosts, long routeId)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                return lease.Oldest.QueryRead(connection =>
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        CachedEntry route = new CachedEntry();
                        route.Id = routeId;
                        command.CommandText = string.Format(StringTable.LookupText694(), routeId);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            // The callback's return value is what QueryRead returns, so null here
                            // becomes LoadRoute's result.
                            if (!reader.Read())
                                return null;
                            route.Hash = reader.GetInt32(0);
                            route.FirstSeen = reader.GetInt64(1);
                        }

                        command.CommandText = string.Format(StringTable.DecodedString301(), route.Id);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                this.ReadRouteHop(reader, hosts, route);
                        }

                        route.IsStable = true;
                        collector.SampleStore.TryAdd(route);
                        return route;
                    }
                });
            }
        }

        /// <summary>
        /// Turns sample rows into target-only samples. Every sample shares one route whose only
        /// hop, number 1, is the target host, and each sample takes as its value the last hop value
        /// in the stored float buffer. Rows whose first value is the gap marker are not returned;
        /// they only mark the next sample as dirty.
        /// </summary>
        public List<TimedEntry> ReadTargetSamples(SqliteConnection connection, IDataReader reader, MonitoredSampleSet collector, Hosts hosts, int capacity = -1)
        {
            List<TimedEntry> samples = new List<TimedEntry>(capacity > -1 ? capacity : 0);
            // Each stored hop value is a 4-byte float.
            int valueSize = 4;
            bool afterGap = false;
            CachedEntry route = new CachedEntry();
            route.IsStable = true;
            route.Hops[(ushort)1] = hosts.TargetHost;
            DateTime previous = DateTime.MinValue;

            while (reader.Read())
            {
                if (this.isCancelled)
                    return samples;
                long id = reader.GetInt64(0);
                // Columns: 0 id, 1 unix time, 2 float buffer, 3 hop count, which may be null and
                // then reads as 0.
                DateTime time = DateTimeExtensions.FromUnixTime(reader.GetInt64(1));
                byte[] buffer = (byte[])reader.GetValue(2);
                byte hopCount = ScalarConverter.ToValue<byte>(reader.GetValue(3), (byte)0);
                TimedEntry sample = new TimedEntry(route);
                sample.Timestamp = time;
                sample.Version = id;
                sample.IsDirty = afterGap;
                // Duration is measured from the previous row read, gap rows included. The first
                // row's duration is measured from DateTime.MinValue.
                sample.Duration = time - previous;
                sample.IsPinned = true;
                previous = time;
                float first = BitConverter.ToSingle(buffer, 0);
                // Example: a hop count of 3 and a 12-byte buffer read the float at offset 8. A hop
                // count of 0, or one whose values would run past the buffer, such as 4 with 12
                // bytes, gives FloatComparer.Missing.
                float last = hopCount < 1 || hopCount * valueSize > buffer.Length
                    ? FloatComparer.Missing
                    : BitConverter.ToSingle(buffer, (hopCount - 1) * valueSize);
                // A gap row sets the flag that marks the following sample as dirty, and the row
                // itself is not added.
                if (first == FloatComparer.Gap)
                {
                    afterGap = true;
                }
                else
                {
                    afterGap = false;
                    // An ArgumentException while setting the value or adding the sample drops that
                    // sample, and reading continues.
                    try
                    {
                        sample.Hosts[(ushort)1] = last;
                        samples.Add(sample);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            return samples;
        }

        /// <summary>
        /// Turns rows into samples on their stored routes. Each route id is resolved through the
        /// collector's store, falling back to ReadRoute. Route ids whose stored hop count disagrees
        /// with the buffer length are collected, and their rows are purged after the reader is
        /// exhausted, with Completed passed to PurgeRowsBatch.
        /// </summary>
        public List<TimedEntry> ReadRouteSamples(SqliteConnection connection, IDataReader reader, MonitoredSampleSet collector, Hosts hosts, int capacity = -1)
        {
            List<TimedEntry> samples = new List<TimedEntry>(capacity > -1 ? capacity : 0);
            HashSet<long> brokenRoutes = new HashSet<long>();
            bool afterGap = false;
            DateTime previous = DateTime.MinValue;
            while (reader.Read())
            {
                if (this.isCancelled)
                    return samples;
                long id = reader.GetInt64(0);
                int routeId = reader.GetInt32(1);
                CachedEntry route;
                // The store lookup and any route load run inside a collector operation that ends
                // before the row's values are read.
                using (collector.BeginOperation(StringTable.DecodedString291()))
                {
                    route = collector.SampleStore.FindById((long)routeId);
                    if (route == null)
                    {
                        route = this.ReadRoute(collector, hosts, (long)routeId, connection);
                        if (route == null)
                            brokenRoutes.Add((long)routeId);
                    }
                }

                // Rows without a route are skipped and change neither previous nor the gap flag.
                if (route == null)
                    continue;

                DateTime time = DateTimeExtensions.FromUnixTime(reader.GetInt64(2));
                TimedEntry sample = new TimedEntry(route);
                sample.Timestamp = time;
                sample.Version = id;
                sample.IsDirty = afterGap;
                sample.Duration = time - previous;
                sample.IsPinned = true;
                previous = time;
                // Example: a route with 4 hops and a 12-byte buffer is marked broken; the 3 floats
                // present are copied and the fourth stays 0. A 20-byte buffer is also marked
                // broken, and only its first 16 bytes are copied.
                float[] values = new float[(int)route.Hops.LastHopNumber];
                byte[] buffer = (byte[])reader.GetValue(3);
                if (route.Hops.LastHopNumber != buffer.Length / 4)
                    brokenRoutes.Add((long)routeId);
                Buffer.BlockCopy(buffer, 0, values, 0, Math.Min(buffer.Length, values.Length * 4));
                // An empty route gives an empty array, and FirstOrDefault returns 0, so such a row
                // counts as a normal sample.
                if (values.FirstOrDefault() == FloatComparer.Gap)
                    afterGap = true;
                else
                {
                    afterGap = false;
                    try
                    {
                        samples.Add(sample);
                        int index = 0;
                        // Values are assigned in the order the route's hops enumerate, so the i-th
                        // hop gets the i-th float.
                        sample.Hosts.Capacity = (int)sample.Entry.Hops.LastHopNumber;
                        foreach (KeyValuePair<ushort, NetworkHost> hop in sample.Entry.Hops)
                        {
                            sample.Hosts[hop.Key] = values[index];
                            ++index;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            if (brokenRoutes.Count > 0)
                SqliteExtensions.PurgeRowsBatch(connection, brokenRoutes.Distinct().ToList(), this.Completed);
            return samples;
        }

        /// <summary>
        /// Gathers samples between start and end from every database the connection store lists for
        /// the session. A database whose session span lies inside the range is read in full; other
        /// databases go through a ranged query with limit, direction and filter. Target-only
        /// sessions read the target host's values, and other sessions read route samples. A
        /// database adds its rows only when at least one of them falls in the range.
        /// </summary>
        internal List<TimedEntry> QuerySamples(MonitoredSampleSet collector, Hosts hosts, DateTime start, DateTime end, int limit, int direction, int filter, bool retry = false)
        {
            List<TimedEntry> result = new List<TimedEntry>();
            List<CachedDatabase> databases = this.hostStore.GetDatabases(this.GetSessionGuid(), start, end);
            // A null list from the connection store yields an empty result without error.
            if (databases == null)
                return result;
            DateTimeRange range = new DateTimeRange(start, end);
            // Distinct reads a database listed twice only once, while the limit check below
            // compares against the last entry of the original list.
            foreach (CachedDatabase database in databases.Distinct())
            {
                // After Cancel, the loop stops and the samples gathered so far are still sorted
                // and returned.
                if (this.isCancelled)
                    break;
                using (CachedDatabase.StoreSession session = database.OpenSession())
                {
                    // Only the last database listed gets the limit; every other database gets 0.
                    int databaseLimit = ReferenceEquals(database, databases.Last()) ? limit : 0;
                    bool startsBefore = start < session.GetCreatedAt();
                    bool endsAfter = end > session.GetLastUsed();
                    try
                    {
                        // The non-short-circuit & evaluates both comparisons. The full read
                        // applies only when the range starts before the database's creation and
                        // ends after its last use, and the database is not in temporary mode.
                        if (startsBefore & endsAfter && !database.IsTemporaryMode())
                            database.ExecuteRead(connection =>
                            {
                                using (connection.BeginTransaction())
                                {
                                    // The count is used only to presize the result list.
                                    int count = 0;
                                    using (SqliteCommand command = connection.CreateCommand())
                                    {
                                        command.CommandText = StringTable.LookupText695();
                                        count = Convert.ToInt32(command.ExecuteScalar());
                                    }

                                    // Target-only sessions read the target host's rows with
                                    // ReadTargetSamples and skip the route-sample read through the
                                    // return below.
                                    if (hosts.IsTemporaryForShortDataLoad)
                                    {
                                        DeleteCommand query = database.GetOrCreateHelper<DeleteCommand>(!retry);
                                        query.IdParameter.Value = hosts.TargetHost.GetDbId();
                                        using (IRecordReader reader = query.Execute())
                                        {
                                            List<TimedEntry> loaded = this.ReadTargetSamples(connection, (IDataReader)reader, collector, hosts, count);
                                            // If any row falls inside the range, all rows are
                                            // added, including those outside it.
                                            if (loaded.Any(sample => range.Contains(sample.Timestamp)))
                                                result.AddRange(loaded);
                                            return;
                                        }
                                    }

                                    ClearCommand all = database.GetOrCreateHelper<ClearCommand>(!retry);
                                    using (IRecordReader reader = all.Execute())
                                    {
                                        List<TimedEntry> loaded = this.ReadRouteSamples(connection, (IDataReader)reader, collector, hosts, count);
                                        if (loaded.Any(sample => range.Contains(sample.Timestamp)))
                                            result.AddRange(loaded);
                                    }
                                }
                            });
                        else
                            database.ExecuteRead(connection =>
                            {
                                if (hosts.IsTemporaryForShortDataLoad)
                                {
                                    UpdateCommand query = database.GetOrCreateHelper<UpdateCommand>(!retry);
                                    query.NameParameter.Value = DateTimeExtensions.ToUnixTime(start);
                                    query.DescriptionParameter.Value = DateTimeExtensions.ToUnixTime(end);
                                    // The ranged helpers get the range in unix time plus the
                                    // limit, direction and filter values; the target variant binds
                                    // the target host's database id, the route variant the session
                                    // id.
                                    query.TypeParameter.Value = databaseLimit;
                                    query.SizeParameter.Value = direction;
                                    query.CountParameter.Value = filter;
                                    query.KeyParameter.Value = hosts.TargetHost.GetDbId();
                                    using (IRecordReader reader = query.Execute())
                                    {
                                        List<TimedEntry> loaded = this.ReadTargetSamples(connection, (IDataReader)reader, collector, hosts, -1);
                                        if (loaded.Any(sample => range.Contains(sample.Timestamp)))
                                            result.AddRange(loaded);
                                    }
                                }
                                else
                                {
                                    ReplaceCommand query = database.GetOrCreateHelper<ReplaceCommand>(!retry);
                                    query.KeyParameter.Value = this.GetSessionId();
                                    query.NameParameter.Value = DateTimeExtensions.ToUnixTime(start);
                                    query.DescriptionParameter.Value = DateTimeExtensions.ToUnixTime(end);
                                    query.TypeParameter.Value = databaseLimit;
                                    query.SizeParameter.Value = direction;
                                    query.CountParameter.Value = filter;
                                    using (IRecordReader reader = query.Execute())
                                    {
                                        List<TimedEntry> loaded = this.ReadRouteSamples(connection, (IDataReader)reader, collector, hosts, -1);
                                        if (loaded.Any(sample => range.Contains(sample.Timestamp)))
                                            result.AddRange(loaded);
                                    }
                                }
                            });
                    }
                    catch (Exception) when (!retry)
                    {
                        return this.QuerySamples(collector, hosts, start, end, limit, direction, filter, true);
                    }
                }
            }

            // List.Sort is not stable, so among samples with equal timestamps the order is not
            // fixed before duplicates are found.
            result.Sort((left, right) => left.Timestamp.CompareTo(right.Timestamp));
            HashSet<long> duplicates = null;
            // For each run of equal timestamps, the versions of every entry after the first are
            // collected, and each sample carrying one of those versions is then removed. Example:
            // times t1, t2, t2 with versions 5, 6, 7 keep versions 5 and 6.
            for (int index = result.Count - 1; index >= 1; --index)
            {
                if (result[index].Timestamp == result[index - 1].Timestamp)
                {
                    if (duplicates == null)
                        duplicates = new HashSet<long>();
                    duplicates.Add(result[index].Version);
                }
            }

            if (duplicates != null && duplicates.Any())
                result = result.Where(sample => !duplicates.Contains(sample.Version)).ToList();
            return result;
        }

        /// <summary>
        /// Reads the comments of one database once. The CommentsLoaded flag is set before the read,
        /// so the database is not read again even if that read fails. Returns true when the
        /// database held any comment.
        /// </summary>
        private bool LoadExceptions(CachedDatabase database, MonitoredSampleSet collector)
        {
            bool found = false;
            if (database.CommentsLoaded)
                return found;
            // Seeded with the groups already in the collector, so reloading does not add a second
            // comment for a known group.
            HashSet<long> seenGroups = new HashSet<long>(collector.Comments.Select(item => item.CommentID));
            List<Comment> events = new List<Comment>();
            database.CommentsLoaded = true;
            database.ExecuteRead(connection =>
            {
                TopicKeyCommand query = database.GetOrCreateHelper<TopicKeyCommand>(true);
                // The helper gets the database's active range end and start in unix time and the
                // session id.
                query.GetUrl().Value = DateTimeExtensions.ToUnixTime(database.GetActiveRange().End);
                query.GetTitle().Value = DateTimeExtensions.ToUnixTime(database.GetActiveRange().Start);
                query.GetKey().Value = this.GetSessionId();
                using (IRecordReader reader = query.Execute())
                {
                    IDataReader records = (IDataReader)reader;
                    while (records.Read())
                    {
                        Comment item = new Comment();
                        item.DbID = records.GetInt32(0);
                        item.Date = DateTimeExtensions.FromUnixTime(records.GetInt64(1));
                        item.Text = records.GetString(2);
                        // Only a stored 1 counts as acknowledged; null or any other value reads as
                        // false.
                        item.Acknowledged = (records.GetValue(5) as long?).GetValueOrDefault() == 1;
                        long? group = records.GetValue(3) as long?;
                        // A null group column gets a fresh group id from the collector. A stored 0
                        // is kept and handled by AssignExceptionGroups below.
                        item.CommentID = group.HasValue ? group.Value : collector.Comments.NextGroupId();
                        item.ObjectID = (records.GetValue(4) as long?).GetValueOrDefault();
                        events.Add(item);
                    }

                    events = events.OrderBy(item => item.CommentID).ToList();
                    if (events.Any())
                        found = true;
                    // ungrouped is evaluated lazily after the sort. AssignExceptionGroups writes
                    // the new group and object ids both to the database and to these same Comment
                    // objects.
                    IEnumerable<Comment> ungrouped = events.Where(item => item.CommentID == 0L);
                    if (ungrouped.Any())
                        this.AssignExceptionGroups(database, ungrouped, collector);
                    // Only the first comment of each group id is added to the collector, counting
                    // the groups already present and those added earlier in this loop.
                    foreach (Comment item in events)
                    {
                        if (!seenGroups.Contains(item.CommentID))
                        {
                            collector.Comments.Add(item);
                            seenGroups.Add(item.CommentID);
                        }
                    }
                }
            });
            return found;
        }

        /// <summary>
        /// Loads comments from every database of the session overlapping start to end that has not
        /// been read yet. Returns false at once when there is no session guid or no database list.
        /// </summary>
        public virtual bool LoadExceptions(MonitoredSampleSet collector, DateTime start, DateTime end)
        {
            bool found = false;
            if (string.IsNullOrEmpty(this.GetSessionGuid()))
                return found;
            List<CachedDatabase> databases = this.hostStore?.GetDatabases(this.GetSessionGuid(), start, end);
            if (databases == null)
                return found;
            foreach (CachedDatabase database in databases.Where(database => !database.CommentsLoaded))
                found = this.LoadExceptions(database, collector) || found;
            return found;
        }

        /// <summary>
        /// Visits the session's databases newest range end first, refreshes those without a valid
        /// range, and loads comments from each database whose lower mark is greater than sequence.
        /// </summary>
        public bool LoadExceptionsAfter(MonitoredSampleSet collector, long sequence)
        {
            bool found = false;
            FileBucket bucket = this.hostStore?.GetBucket(this.GetSessionGuid());
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                foreach (CachedDatabase database in lease.Items.OrderByDescending(database => database.GetActiveRange().End))
                {
                    // The refresh comes before GetLowerMark, so a stale range is not used for the
                    // comparison.
                    if (!database.HasValidRange())
                        database.Refresh();
                    if (database.GetLowerMark() > sequence)
                        found = this.LoadExceptions(database, collector) || found;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the oldest database's lower mark, or 0 when the bucket has no database. In
        /// Sentinel mode a result of 0 is replaced as described below and stored back.
        /// </summary>
        public long GetLastSequence()
        {
            FileBucket bucket = this.hostStore?.FindBucket(this.GetSessionGuid());
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                long sequence = lease.Oldest?.GetLowerMark() ?? 0L;
                // Sentinel mode with a zero mark takes the mark of the newest database that has a
                // positive one. Example: marks 0, 17 and 9, newest first, give 17.
                if (sequence == 0L && this.GetCollectorMode() == CollectorMode.Sentinel)
                {
                    foreach (CachedDatabase database in lease.Items.OrderByDescending(database => database.GetActiveRange().End))
                    {
                        if (!database.HasValidRange())
                            database.Refresh();
                        if (database.GetLowerMark() > 0L)
                        {
                            sequence = database.GetLowerMark();
                            break;
                        }
                    }

                    // When no database has a mark, 1 is used, so Sentinel mode never returns 0
                    // while the bucket has a database.
                    if (sequence == 0L)
                        sequence = 1L;
                    // Extending the oldest database's mark lets the next call find the value
                    // directly.
                    lease.Oldest?.ExtendLower(sequence);
                }

                return sequence;
            }
        }

        /// <summary>
        /// Gives each comment in events the group and object ids of the comment FindOrAdd returns
        /// for its date and text, and writes them to the comment's row by DbID in one transaction.
        /// On failure the error is wrapped and reported and the transaction rolled back, while the
        /// Comment objects keep the ids already assigned.
        /// </summary>
        private void AssignExceptionGroups(CachedDatabase database, IEnumerable<Comment> events, MonitoredSampleSet collector)
        {
            database.ExecuteWrite(connection =>
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        TopicSaveCommand command = database.GetOrCreateHelper<TopicSaveCommand>(true);
                        foreach (Comment item in events)
                        {
                            Comment known = collector.Comments.FindOrAdd(item.Date, item.Text);
                            command.GetKey().Value = item.DbID;
                            item.CommentID = known.CommentID;
                            command.GetTitle().Value = known.CommentID;
                            item.ObjectID = known.ObjectID;
                            command.GetBody().Value = known.ObjectID;
                            ((CommandBase)command).ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        this.errorHandler?.Invoke(new Exception(StringTable.LookupText696(), ex));
                        transaction.Rollback();
                    }
                }
            });
        }

        /// <summary>
        /// Loads the session's hosts into hosts and picks the target host by the id stored for the
        /// session. Hosts with a positive HostID are added as they are. A host with HostID 0
        /// becomes the empty host when the empty host has no database id yet; otherwise its rows
        /// are folded into the existing empty host.
        /// </summary>
        private void ReadHosts(MonitoredSampleSet collector, Hosts hosts, SqliteConnection connection)
        {
            // Stays 0 when the session has no stored target, and then only a host with database id
            // 0 could match.
            int targetId = 0;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = string.Format(StringTable.DecodedString292(), this.GetSessionId());

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        targetId = reader.GetInt32(0);
                }

                // The host query depends on whether the connection string contains a string-table
                // token, and only one of the two texts takes the session id.
                if (!connection.ConnectionString.Contains(StringTable.DecodedString293()))
                    command.CommandText = StringTable.DecodedString294();
                else
                    command.CommandText = string.Format(StringTable.DecodedString295(), this.GetSessionId());

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        NetworkHost host = this.ReadHost(reader);
                        if (host.HostID > 0)
                            hosts.AddHostWithKnownID(host);
                        else if (hosts.EmptyHost.GetDbId() == 0L)
                        {
                            hosts.ReplaceEmptyHost(host);
                        }
                        else
                        {
                            // The first cleanup command gets the empty host's id and the
                            // duplicate's id, the second only the duplicate's id. Each reports a
                            // warning only when it affected rows, and the loop continues with the
                            // existing empty host in place of the duplicate.
                            using (SqliteCommand cleanup = connection.CreateCommand())
                            {
                                cleanup.CommandText = string.Format(StringTable.DecodedString296(), hosts.EmptyHost.GetDbId(), host.GetDbId());
                                if (cleanup.ExecuteNonQuery() > 0)
                                    this.warningHandler?.Invoke(new Exception(string.Format(StringTable.DecodedString297(), hosts.EmptyHost.GetDbId(), host.GetDbId())));
                                cleanup.CommandText = string.Format(StringTable.DecodedString298(), host.GetDbId());
                                if (cleanup.ExecuteNonQuery() > 0)
                                    this.warningHandler?.Invoke(new Exception(string.Format(StringTable.DecodedString299(), hosts.EmptyHost.GetDbId(), host.GetDbId())));
                            }

                            host = hosts.EmptyHost;
                        }

                        // Matching is on database id, so when a duplicate was folded in, it is the
                        // existing empty host that becomes the target.
                        if (host.GetDbId() == targetId)
                            hosts.TargetHost = host;
                    }
                }
            }
        }

        /// <summary>
        /// Loads every route row, then the hops of every route in the collector's store, not only
        /// those just read, and marks each one stable. A route whose first-seen column is null is
        /// added and then has its FirstSeen written back.
        /// </summary>
        [Obsolete("Sometimes with oscillating routes, loading all can exhaust memory. Lazy load routes as needed with LoadRoute(..)")]
        private void ReadAllRoutes(MonitoredSampleSet collector, Hosts hosts, SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString300();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CachedEntry route = new CachedEntry();
                        route.Id = reader.GetInt64(0);
                        route.Hash = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                        {
                            route.FirstSeen = reader.GetInt64(2);
                            collector.SampleStore.TryAdd(route);
                        }
                        else
                        {
                            collector.SampleStore.TryAdd(route);
                            this.WriteRouteFirstSeen(connection, route);
                        }
                    }
                }

                foreach (CachedEntry route in collector.SampleStore.Entries)
                {
                    command.CommandText = string.Format(StringTable.DecodedString301(), route.Id);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            this.ReadRouteHop(reader, hosts, route);
                    }

                    route.IsStable = true;
                }
            }
        }

        /// <summary>
        /// A null or DBNull scalar leaves the route store untouched; otherwise the highest stored
        /// route id is passed to AdvanceId.
        /// </summary>
        private void ReadMaxRouteId(MonitoredSampleSet collector, Hosts hosts, SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString302();
                object value = command.ExecuteScalar();
                if (value == null || value is DBNull)
                    return;
                long highest = Convert.ToInt64(value);
                collector.SampleStore.AdvanceId(highest);
            }
        }

        /// <summary>
        /// Builds a route from its row and hop rows and adds it to the collector's store. With no
        /// route row, the route keeps its default hash and first-seen values and only its hops are
        /// filled in. When FirstSeen is -1 after reading, WriteRouteFirstSeen stores it.
        /// </summary>
        private CachedEntry ReadRoute(MonitoredSampleSet collector, Hosts hosts, long routeId, SqliteConnection connection)
        {
            CachedEntry route = null;
            using (SqliteCommand command = connection.CreateCommand())
            {
                route = new CachedEntry();
                route.Id = routeId;
                command.CommandText = string.Format(StringTable.DecodedString303(), routeId);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        route.Hash = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            route.FirstSeen = reader.GetInt64(1);
                    }
                }

                command.CommandText = string.Format(StringTable.DecodedString301(), routeId);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        this.ReadRouteHop(reader, hosts, route);
                }

                route.IsStable = true;
                if (route.FirstSeen == -1L)
                {
                    collector.SampleStore.TryAdd(route);
                    this.WriteRouteFirstSeen(connection, route);
                }
                else
                    collector.SampleStore.TryAdd(route);
            }

            return route;
        }

        /// <summary>
        /// Column 0 is the host's database id and column 1 the hop number. A hop number below 1
        /// throws, and so does an unknown host, with a message that names the hop, the host id, the
        /// route's first-seen value and the oldest file.
        /// </summary>
        private void ReadRouteHop(IDataReader reader, Hosts hosts, CachedEntry route)
        {
            int hostId = reader.GetInt32(0);
            int index = reader.GetInt32(1);
            ushort hop = (ushort)index;
            // The check runs after the ushort cast, so 65536 wraps to 0 and throws, while 65537
            // wraps to hop 1.
            if (hop < 1)
                throw new Exception(string.Format(StringTable.DecodedString304(), index));
            NetworkHost host = hosts.GetByDbID((long)hostId);
            if (host == null)
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    throw new Exception(string.Format(StringTable.DecodedString305(), hop, hostId, route.FirstSeen, lease.Oldest.GetFileName()));
                }
            }

            route.Hops[hop] = host;
        }

        /// <summary>
        /// Makes sure the collector holds samples for a requested window. Comments for the range
        /// are loaded first, under a lock on the collector's comment list. Samples are then queried
        /// and merged when the collector is empty, when the window reaches before the loaded data,
        /// or when fewer than limit loaded samples lie at or before end.
        /// </summary>
        public void EnsureSamplesLoaded(MonitoredSampleSet collector, Hosts hosts, DateTime start, DateTime end, int limit, int filter)
        {
            this.EnsureOpen();
            lock (collector.Comments)
                this.LoadExceptions(collector, start, end);
            DateTime from = start;
            DateTime to = end;
            using (collector.BeginOperation(StringTable.DecodedString306(), start, end))
            {
                if (this.HasData(collector))
                {
                    // With loaded data, only the part before the first loaded sample is queried.
                    // Example: loaded 10:00 to 11:00 and a request for 09:30 to 10:30 set to to
                    // 10:00 and keep from at 09:30. A request from 10:15 returns at once.
                    to = collector.FirstSampleTime;
                    if (from > collector.LastSampleTime)
                        from = collector.LastSampleTime;
                    if (from > collector.FirstSampleTime)
                        return;
                }

                // With loaded data, to equals FirstSampleTime, so only from being earlier than it
                // can make this true.
                bool needsLoad = !this.HasData(collector) || from < collector.FirstSampleTime || to > collector.LastSampleTime;
                if (!needsLoad)
                {
                    // A negative result is treated as the complement of an insertion point, so
                    // ~index - 1 is the position of the last entry before end and index + 1 the
                    // number of entries up to end.
                    int index = collector.Timeline.IndexOf(end);
                    if (index < 0)
                        index = ~index - 1;
                    if (index + 1 < limit)
                        needsLoad = true;
                }

                if (!needsLoad)
                    return;
                // Direction is 2 only when the first sample time lies after to. That covers an
                // empty collector, whose first time is still MaxValue; with loaded data to equals
                // FirstSampleTime and direction is 0.
                int direction = collector.FirstSampleTime > to ? 2 : 0;
                List<TimedEntry> samples = this.QuerySamples(collector, hosts, from, to, limit, direction, filter, false);
                this.MergeSamples(collector, samples);
            }
        }

        /// <summary>
        /// Builds a host from columns id, name, address, details, HostID and an optional last-seen
        /// value.
        /// </summary>
        private NetworkHost ReadHost(IDataReader reader)
        {
            int id = reader.GetInt32(0);
            string name = reader.GetString(1);
            string address = reader.GetString(2);
            string details = reader.GetString(3);
            int hostId = reader.GetInt32(4);
            NetworkHost host = null;
            // Details whose trimmed text starts with a string-table token are parsed as a JSON
            // string dictionary. If parsing throws, the raw text is used instead, so a malformed
            // value does not stop host loading.
            if (details.Trim().StartsWith(StringTable.DecodedString307()))
            {
                try
                {
                    host = new NetworkHost(name, address, JsonConvert.DeserializeObject<Dictionary<string, string>>(details));
                }
                catch (Exception)
                {
                    host = new NetworkHost(name, address, details);
                }
            }
            else
                host = new NetworkHost(name, address, details);

            if (!reader.IsDBNull(5))
                host.SetLastSeen(reader.GetInt64(5));
            host.SetDbId((long)id);
            host.HostID = hostId;
            return host;
        }

        /// <summary>
        /// Binds address, name, info string, HostID and last-seen, and stores the returned scalar
        /// as the host's database id. Callers run it inside their own write transaction.
        /// </summary>
        private void InsertHost(HostInsert command, NetworkHost host, Hosts hosts)
        {
            command.GetKey().Value = host.IPAddress.ToString();
            command.GetTitle().Value = host.HostName;
            command.GetBody().Value = host.ToInfoString();
            command.GetAuthor().Value = host.HostID;
            command.GetDate().Value = host.GetLastSeen();
            int id = command.ScalarInt();
            host.SetDbId(id);
        }

        /// <summary>
        /// The route row is inserted first because its returned id is needed for every hop row.
        /// Then one hop row per hop is written with the route id, the host's database id and the
        /// hop number. The hop hosts must already have database ids, which SaveRouteHosts provides.
        /// </summary>
        private void InsertRoute(RouteInsert command, TripleParameterCommand hops, CachedEntry route)
        {
            command.GetKey().Value = route.Hash;
            command.GetTitle().Value = route.FirstSeen;
            route.Id = (long)command.ScalarInt();
            foreach (KeyValuePair<ushort, NetworkHost> hop in route.Hops)
            {
                hops.FirstParameter.Value = route.Id;
                hops.SecondParameter.Value = hop.Value.GetDbId();
                hops.ThirdParameter.Value = (int)hop.Key;
                ((CommandBase)hops).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Guards writes that reference a route: id 0 means the route was never stored. The
        /// exception names the context, the route's description and its first-seen value.
        /// </summary>
        private void CheckRouteSaved(CachedEntry route, string context)
        {
            if (route.Id == 0L)
                throw new Exception(string.Format(StringTable.DecodedString308(), context, route.Description, route.FirstSeen));
        }

        /// <summary>
        /// Writes the route's hash under its id and clears the dirty flag, so SaveRoute skips the
        /// route until it is marked dirty again.
        /// </summary>
        private void UpdateRoute(PairParameterCommand command, CachedEntry route)
        {
            command.FirstParameter.Value = route.Id;
            command.SecondParameter.Value = route.Hash;
            ((CommandBase)command).ExecuteNonQuery();
            route.IsDirty = false;
        }

        /// <summary>
        /// The helper comes from the bucket's oldest database, not from the connection passed in.
        /// </summary>
        private void WriteRouteFirstSeen(SqliteConnection connection, CachedEntry route)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                SessionLookupCommand command = lease.Oldest.GetOrCreateHelper<SessionLookupCommand>(true);
                command.GetKey().Value = route.Id;
                command.GetTitle().Value = route.FirstSeen;
                ((CommandBase)command).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the session from AppPaths and deletes its archive only when the connection store
        /// reports that it released the session. The id is then reset to 0, after which HasStarted
        /// is false.
        /// </summary>
        public void Delete()
        {
            this.sessionStore.RemoveSession(this.GetSessionGuid());
            if (this.hostStore.ReleaseSession(this.GetSessionGuid()))
                this.sessionStore.GetArchive()?.Delete(this.GetSessionId());
            this.SetSessionId(0L);
        }

        /// <summary>
        /// Requires an open, started session and runs a single command on the oldest database with
        /// id as its only parameter.
        /// </summary>
        public void DeleteRecord(int id)
        {
            this.EnsureOpen();
            if (!this.HasStarted())
                throw new SessionHasNotBeenPersistedException(StringTable.DecodedString309());
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(connection =>
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.LookupText697();
                        command.Parameters.AddWithValue(StringTable.DecodedString23(), id);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                });
            }
        }

        /// <summary>
        /// Deletes the session's samples between start and end in the oldest database. When rows
        /// were deleted and a sample follows end, a gap row is inserted 2.5 seconds before that
        /// sample on its route, unless that sample is itself a gap, so the following sample reads
        /// as coming after a gap.
        /// </summary>
        public void DeleteSamples(MonitoredSampleSet collector, Hosts hosts, DateTime start, DateTime end)
        {
            this.EnsureOpen();
            if (!this.HasStarted())
                throw new SessionHasNotBeenPersistedException(StringTable.DecodedString310());
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(connection =>
                {
                    int deleted = 0;
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.LookupText698();
                        command.Parameters.AddWithValue(StringTable.LookupText594(), this.GetSessionId());
                        command.Parameters.AddWithValue(StringTable.LookupText608(), DateTimeExtensions.ToUnixTime(start));
                        command.Parameters.AddWithValue(StringTable.LookupText609(), DateTimeExtensions.ToUnixTime(end));
                        deleted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }

                    // When nothing was deleted, the following sample is left as it is.
                    if (deleted > 0)
                    {
                        CachedEntry route = null;
                        DateTime time;
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.LookupText699();
                            command.Parameters.AddWithValue(StringTable.LookupText594(), this.GetSessionId());
                            command.Parameters.AddWithValue(StringTable.LookupText700(), DateTimeExtensions.ToUnixTime(end));
                            using (SqliteDataReader reader = command.ExecuteReader())
                            {
                                if (!reader.Read())
                                    return;
                                // Columns of the next row: 1 unix time, 2 value buffer, 3 route
                                // id. With no following row the callback returns without inserting
                                // anything.
                                time = DateTimeExtensions.FromUnixTime(reader.GetInt64(1));
                                long routeId = reader.GetInt64(3);
                                CachedEntry known = collector.SampleStore.FindById(routeId);
                                if (known != null)
                                {
                                    route = known;
                                    this.CheckRouteSaved(route, StringTable.LookupText701());
                                }
                                else
                                {
                                    CachedEntry loaded = this.ReadRoute(collector, hosts, routeId, connection);
                                    if (loaded == null)
                                        throw new Exception(string.Format(StringTable.LookupText702(), routeId));
                                    this.CheckRouteSaved(loaded, StringTable.LookupText703());
                                    route = loaded;
                                }

                                // A route without hops throws here, before any gap row is built.
                                if (route.Hops.LastHopNumber == 0)
                                    throw new Exception(StringTable.LookupText704());
                                this.CheckRouteSaved(route, StringTable.LookupText705());
                                float[] values = new float[(int)route.Hops.LastHopNumber];
                                byte[] buffer = (byte[])reader.GetValue(2);
                                Buffer.BlockCopy(buffer, 0, values, 0, buffer.Length);
                                // A following sample that already carries the gap marker needs no
                                // new gap.
                                if (values[0] == FloatComparer.Gap)
                                    return;
                            }
                        }

                        // Example: a following sample at 12:00:10 gives a gap row at 12:00:07.5
                        // with the gap marker on every hop of its route.
                        DateTime gapTime = time - TimeSpan.FromSeconds(2.5);
                        TimedEntry gap = new TimedEntry(route);
                        gap.Timestamp = gapTime;
                        foreach (KeyValuePair<ushort, NetworkHost> hop in gap.Entry.Hops)
                            gap.Hosts[hop.Key] = FloatComparer.Gap;
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            SampleSetInsert insert = lease.Oldest.GetOrCreateHelper<SampleSetInsert>(true);
                            this.CheckRouteSaved(route, StringTable.LookupText706());
                            insert.VersionParameter.Value = route.Id;
                            insert.TimestampParameter.Value = DateTimeExtensions.ToUnixTime(gapTime);
                            int count = gap.Hosts.Count;
                            byte[] payload = new byte[count * 4];
                            Buffer.BlockCopy(gap.Hosts.Values.ToArray(), 0, payload, 0, count * 4);
                            insert.PayloadParameter.Value = payload;
                            // The returned id is stored on the gap sample, which is not added to
                            // any collector.
                            gap.Version = ((ScalarCommandBase)insert).ScalarLong();
                            transaction.Commit();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Finds the route in use at time. Databases from time onward are searched in order of
        /// range start, skipping those whose path contains a string-table token, and the first
        /// route id found is resolved through the store or ReadRoute. If none matches and some
        /// database name contains that token, the archive is asked.
        /// </summary>
        public CachedEntry FindRouteAt(MonitoredSampleSet collector, Hosts hosts, DateTime time)
        {
            this.EnsureOpen();
            List<CachedDatabase> databases = this.hostStore.GetDatabases(this.GetSessionGuid(), time, DateTime.MaxValue);
            if (databases == null || !databases.Any())
                return null;
            // Checks the file name here, while the loop below checks the full path.
            bool hasArchived = databases.Any(database => database.GetFileName().Contains(StringTable.DecodedString293()));

            // Local function: looks up the route id for time in one database and returns null when
            // there is none.
            CachedEntry FindIn(CachedDatabase database)
            {
                FindCommand query = database.GetOrCreateHelper<FindCommand>(true);
                query.KeyParameter.Value = this.GetSessionId();
                query.ValueParameter.Value = DateTimeExtensions.ToUnixTime(time);
                object value = query.QueryScalar();
                if (value == null)
                    return null;
                int routeId = Convert.ToInt32(value);
                CachedEntry route = collector.SampleStore.FindById((long)routeId);
                if (route == null)
                    database.ExecuteRead(connection => { route = this.ReadRoute(collector, hosts, (long)routeId, connection); });
                return route;
            }

            foreach (CachedDatabase database in databases.OrderBy(database => database.GetActiveRange().Start))
            {
                if (!database.GetFilePath().Contains(StringTable.DecodedString293()))
                {
                    CachedEntry route = FindIn(database);
                    if (route != null)
                        return route;
                }
            }

            if (hasArchived && this.sessionStore.GetArchive() != null)
            {
                int archivedRouteId;
                CachedEntry archived = this.sessionStore.GetArchive().FindRoute(collector, this.GetSessionId(), time, out archivedRouteId);
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    // If the archive returns no route, the route id it reported is read from the
                    // oldest database instead.
                    return archived ?? lease.Oldest.QueryRead(connection => this.ReadRoute(collector, hosts, (long)archivedRouteId, connection));
                }
            }

            return null;
        }

        /// <summary>
        /// Runs a command with mode inserted into its text on each listed database, or on every
        /// database of the bucket when databases is null, skipping null, temporary and in-memory
        /// databases.
        /// </summary>
        public void Checkpoint(string mode = "FULL", IList<CachedDatabase> databases = null)
        {
            // A non-empty mode containing any non-letter is replaced by FULL, so only letters
            // reach the command text. An empty or null mode passes through unchanged.
            if (!string.IsNullOrEmpty(mode) && !mode.All(char.IsLetter))
                mode = "FULL";
            using (FileBucket.BucketLease lease = this.hostStore.FindBucket(this.GetSessionGuid()).Open())
            {
                IEnumerable<CachedDatabase> targets = databases ?? (IEnumerable<CachedDatabase>)lease;
                foreach (CachedDatabase database in targets)
                {
                    if (database != null && !database.IsTemporaryMode() && !database.IsMemoryKind())
                    {
                        database.ExecuteRead(connection =>
                        {
                            using (SqliteCommand command = connection.CreateCommand())
                            {
                                command.CommandText = StringTable.LookupText475() + mode + StringTable.DecodedString57();
                                using (SqliteDataReader reader = command.ExecuteReader())
                                {
                                    // Only the first result row is read, and its values are not
                                    // used.
                                    reader.Read();
                                }
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Stores one comment of a started session in the database that AppPaths picks for its
        /// date. A comment with DbID 0 or less is new and is inserted after a marker command for
        /// its date; any other is updated by DbID.
        /// </summary>
        public virtual void SaveException(Comment item)
        {
            this.EnsureOpen();
            if (!this.HasStarted())
                return;
            CachedDatabase target = this.sessionStore.GetDatabaseFor(this.GetSessionGuid(), DateTimeExtensions.ToUnixTime(item.Date));
            FileBucket bucket = this.hostStore.ReloadBucket(this.GetSessionGuid());
            bool isNew = item.DbID <= 0;
            if (isNew)
            {
                using (FileBucket.BucketLease lease = bucket.Open())
                {
                    // The new id comes from NextSequence on the oldest database, not on the target
                    // database.
                    item.DbID = (int)this.NextSequence(lease.Oldest, StringTable.DecodedString311());
                }
            }

            // In Sentinel mode the comment gets ObjectID one past GetLastSequence, and the oldest
            // database's lower mark is extended to it before the write.
            if (this.GetCollectorMode() == CollectorMode.Sentinel)
            {
                long sequence = this.GetLastSequence();
                item.ObjectID = sequence + 1L;
                using (FileBucket.BucketLease lease = bucket.Open())
                {
                    lease.Oldest.ExtendLower(item.ObjectID);
                }
            }

            target.ExecuteWrite(connection =>
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    if (!isNew)
                    {
                        ArticleSaveCommand command = target.GetOrCreateHelper<ArticleSaveCommand>(true);
                        command.GetKey().Value = item.DbID;
                        command.GetStatus().Value = DateTimeExtensions.ToUnixTime(item.Date);
                        command.GetBody().Value = item.Text;
                        command.GetTitle().Value = item.CommentID;
                        command.GetAuthor().Value = item.ObjectID;
                        command.GetDate().Value = item.Acknowledged ? 1 : 0;
                        ((CommandBase)command).ExecuteNonQuery();
                    }
                    else
                    {
                        ArticleKeyCommand marker = target.GetOrCreateHelper<ArticleKeyCommand>(true);
                        marker.GetKey().Value = DateTimeExtensions.ToUnixTime(item.Date);
                        marker.ExecuteNonQuery();
                        CommentInsert comment = target.GetOrCreateHelper<CommentInsert>(true);
                        comment.GetKey().Value = item.DbID;
                        comment.GetDate().Value = DateTimeExtensions.ToUnixTime(item.Date);
                        comment.GetBody().Value = this.GetSessionId();
                        comment.GetAuthor().Value = item.Text;
                        comment.GetTitle().Value = item.CommentID;
                        comment.GetStatus().Value = item.ObjectID;
                        ((CommandBase)comment).ExecuteNonQuery();
                    }

                    // A positive ObjectID extends the target's lower mark inside the same write.
                    if (item.ObjectID > 0L)
                        target.ExtendLower(item.ObjectID);
                    transaction.Commit();
                }
            });
            // In Magneto mode the oldest database's mark is extended as well, after the target's
            // transaction has committed.
            if (item.ObjectID > 0L && this.GetCollectorMode() == CollectorMode.Magneto)
            {
                using (FileBucket.BucketLease lease = bucket.Open())
                {
                    lease.Oldest.ExtendLower(item.ObjectID);
                }
            }
        }

        /// <summary>
        /// Ensures the session is open and initialized and the route's hosts are stored. It then
        /// inserts the route when it has no id yet, or updates its hash when it is dirty. A stored
        /// route that is not dirty causes no write.
        /// </summary>
        public void SaveRoute(CachedEntry route, MonitoredSampleSet collector, Hosts hosts)
        {
            this.EnsureOpen();
            this.EnsureInitialized(collector, hosts, !this.IsInitialized());
            this.SaveRouteHosts(route.Hops, hosts);
            if (route.Id == 0L)
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    lease.Oldest.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            RouteInsert insert = lease.Oldest.GetOrCreateHelper<RouteInsert>(true);
                            TripleParameterCommand hops = lease.Oldest.GetOrCreateHelper<TripleParameterCommand>(true);
                            this.InsertRoute(insert, hops, route);
                            transaction.Commit();
                            // After an insert the oldest database's end id is set to -1, after the
                            // commit.
                            lease.Oldest.SetEndId(-1L);
                        }
                    });
                }
            }
            else if (route.IsDirty)
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    lease.Oldest.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            PairParameterCommand update = lease.Oldest.GetOrCreateHelper<PairParameterCommand>(true);
                            this.UpdateRoute(update, route);
                            transaction.Commit();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Inserts host in its own transaction whether or not it already has a database id, then
        /// sets the oldest database's start id to -1.
        /// </summary>
        public void SaveHost(NetworkHost host, MonitoredSampleSet collector, Hosts hosts)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        HostInsert insert = lease.Oldest.GetOrCreateHelper<HostInsert>(true);
                        this.InsertHost(insert, host, hosts);
                        transaction.Commit();
                        lease.Oldest.SetStartId(-1L);
                    }
                });
            }
        }

        /// <summary>
        /// Gives each hop host without a database id the id of the host with the same HostID in
        /// hosts. Hosts whose match has no id either are inserted, all in one transaction.
        /// </summary>
        private void SaveRouteHosts(RouteHosts hops, Hosts hosts)
        {
            List<NetworkHost> missing = null;
            foreach (KeyValuePair<ushort, NetworkHost> hop in hops)
            {
                if (hop.Value.GetDbId() == 0L)
                {
                    NetworkHost known = hosts.GetHostByHostID(hop.Value.HostID);
                    if (known.GetDbId() == 0L)
                    {
                        if (missing == null)
                            missing = new List<NetworkHost>();
                        missing.Add(hop.Value);
                    }
                    else
                        hop.Value.SetDbId(known.GetDbId());
                }
            }

            // No write happens when every hop host already had or found an id.
            if ((missing?.Count ?? 0) > 0)
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    lease.Oldest.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            HostInsert insert = lease.Oldest.GetOrCreateHelper<HostInsert>(true);
                            foreach (NetworkHost host in missing)
                                this.InsertHost(insert, host, hosts);
                            transaction.Commit();
                        }
                    });
                }
            }
        }

        private void PrepareSample(TimedEntry sample, MonitoredSampleSet collector, Hosts hosts)
        {
            this.SaveRouteHosts(sample.Entry.Hops, hosts);
            this.SaveRoute(sample.Entry, collector, hosts);
        }

        /// <summary>
        /// Hop values are packed as consecutive 4-byte floats, 3 hops giving 12 bytes, and the
        /// sample's version becomes the id the insert returns.
        /// </summary>
        private long InsertSample(SampleSetInsert command, TimedEntry sample)
        {
            this.CheckRouteSaved(sample.Entry, StringTable.DecodedString312());
            command.VersionParameter.Value = sample.Entry.Id;
            command.TimestampParameter.Value = DateTimeExtensions.ToUnixTime(sample.Timestamp);
            int count = sample.Hosts.Count;
            byte[] payload = new byte[count * 4];
            Buffer.BlockCopy(sample.Hosts.Values.ToArray(), 0, payload, 0, count * 4);
            command.PayloadParameter.Value = payload;
            sample.Version = ((ScalarCommandBase)command).ScalarLong();
            return sample.Version;
        }

        /// <summary>
        /// Same packing as InsertSample. The id parameter must already be bound by the caller, and
        /// the returned value becomes the version.
        /// </summary>
        private void InsertSampleWithId(SampleSetWithIdInsert command, TimedEntry sample)
        {
            this.CheckRouteSaved(sample.Entry, StringTable.DecodedString313());
            command.VersionParameter.Value = sample.Entry.Id;
            command.TimestampParameter.Value = DateTimeExtensions.ToUnixTime(sample.Timestamp);
            int count = sample.Hosts.Count;
            byte[] payload = new byte[count * 4];
            Buffer.BlockCopy(sample.Hosts.Values.ToArray(), 0, payload, 0, count * 4);
            command.PayloadParameter.Value = payload;
            sample.Version = ((ScalarCommandBase)command).ScalarLong();
        }

        /// <summary>
        /// Stores the sample's hosts and route right away, then queues the sample on AppPaths with
        /// the session guid and its unix timestamp. The sample row itself is not written here, so
        /// its version stays unset until the queued item is written.
        /// </summary>
        public void SaveSample(TimedEntry sample, MonitoredSampleSet collector, Hosts hosts)
        {
            this.EnsureOpen();
            this.EnsureInitialized(collector, hosts, !this.IsInitialized());
            this.PrepareSample(sample, collector, hosts);
            AppPaths paths = this.sessionStore;
            AppPaths.PendingSample pending = new AppPaths.PendingSample();
            pending.SetSample(sample);
            pending.SetSessionGuid(this.GetSessionGuid());
            pending.SetTimestamp(DateTimeExtensions.ToUnixTime(sample.Timestamp));
            paths.Enqueue(pending);
        }

        /// <summary>
        /// Same as the other overload, but the queued item also carries sequence.
        /// </summary>
        public void SaveSample(TimedEntry sample, MonitoredSampleSet collector, Hosts hosts, long sequence)
        {
            this.EnsureOpen();
            this.EnsureInitialized(collector, hosts, !this.IsInitialized());
            this.PrepareSample(sample, collector, hosts);
            AppPaths paths = this.sessionStore;
            AppPaths.PendingSample pending = new AppPaths.PendingSample();
            pending.SetSample(sample);
            pending.SetSessionGuid(this.GetSessionGuid());
            pending.SetTimestamp(DateTimeExtensions.ToUnixTime(sample.Timestamp));
            pending.SetSequence(sequence);
            paths.Enqueue(pending);
        }

        /// <summary>
        /// Copies each in-memory database of the session into a new file. The file is named from
        /// the display name, plus the target host's label when it has one, and the database's start
        /// time. The copies are then handed to the connection store as one batch.
        /// </summary>
        public void Export(Hosts hosts)
        {
            this.hostStore.ReloadBucket(this.GetSessionGuid());
            FileBucket bucket = this.hostStore.GetBucket(this.GetSessionGuid());
            if (bucket == null)
                return;
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                IEnumerable<CachedDatabase> sources = ((IEnumerable<CachedDatabase>)lease).Where(database => database.IsMemoryKind());
                List<CachedDatabase> exported = new List<CachedDatabase>();
                string name = this.GetDisplayName();
                // The string-table separator and the label are added only when the label is not
                // empty.
                if (!string.IsNullOrEmpty(((BasicHost)hosts.TargetHost).GetLabel()))
                    name = this.GetDisplayName() + StringTable.DecodedString195() + ((BasicHost)hosts.TargetHost).GetLabel();
                foreach (CachedDatabase source in sources)
                {
                    string path = this.sessionStore.GetDatabasePath(name, this.GetSessionGuid(), source.GetActiveRange().Start);
                    string directoryName = Path.GetDirectoryName(path);
                    if (!Directory.Exists(directoryName))
                        Directory.CreateDirectory(directoryName);
                    using SqliteConnection target = AppPaths.CreateConnection(path, false);
                    target.Open();
                    // Any schema already in the file is dropped and the auxiliary tables created
                    // before the backup overwrites the file's pages.
                    SqliteExtensions.DropSchema(target);
                    SqliteExtensions.CreateAuxiliaryTables(target);
                    // The copy is described by its file name and directory name, takes the session
                    // id as its version, and gets the source's active range as its session span.
                    CachedDatabase copy = new CachedDatabase(Path.GetFileName(path), new DirectoryInfo(Path.GetDirectoryName(path)).Name, false, ResultKind.Unknown, this.GetSessionGuid());
                    copy.SetVersion(this.GetSessionId());
                    using (CachedDatabase.StoreSession session = copy.OpenSession())
                    {
                        session.SetCreatedAt(source.GetActiveRange().Start);
                        session.SetLastUsed(source.GetActiveRange().End);
                    }

                    source.ExecuteWrite(connection =>
                    {
                        sqlite3_backup backup = raw.sqlite3_backup_init(target.Handle, StringTable.LookupText381(), connection.Handle, StringTable.LookupText381());
                        // A page count of -1 copies all remaining pages in one step, so any result
                        // other than SQLITE_DONE means the copy did not finish, and it is reported
                        // as an exception.
                        int result = raw.sqlite3_backup_step(backup, -1);
                        raw.sqlite3_backup_finish(backup);
                        if (result != raw.SQLITE_DONE)
                            throw new Exception(StringTable.LookupText707());
                    });
                    exported.Add(copy);
                }

                this.hostStore.AddBatch(new ItemBatch
                {
                    Label = this.GetSessionGuid(),
                    Total = this.GetSessionId(),
                    Items = exported
                }, true);
            }
        }

        /// <summary>
        /// Queues each sample without a version and saves each comment, reporting progress in steps
        /// of at least one percent and stopping when cancellation is requested. The session is then
        /// flushed in the connection store, even after a cancel. Example: 200 items report after
        /// every second item.
        /// </summary>
        public void SaveAll(MonitoredSampleSet collector, Hosts hosts, ProgressInfo progress)
        {
            // Without a progress object the token is CancellationToken.None, which never signals.
            CancellationToken token = progress != null ? progress.CancelTokenSource.Token : CancellationToken.None;
            int processed = 0;
            int total = collector.Timeline.Values.Count + collector.Comments.Count;
            float reported = 0f;
            using (collector.BeginOperation(StringTable.DecodedString314()))
            {
                // A version of 0 or less marks a sample that has not been stored.
                IEnumerable<TimedEntry> unsaved = collector.Timeline.Values.Where(sample => sample.Version <= 0L);
                foreach (TimedEntry sample in unsaved)
                {
                    this.SaveSample(sample, collector, hosts);
                    processed++;
                    // total is at least one whenever this runs, because a loop body only runs for
                    // an item that was counted.
                    if ((float)processed / total - reported >= 0.01f)
                    {
                        reported = (float)processed / total;
                        progress?.UpdateProgress(reported * 100f, null);
                    }

                    if (token.IsCancellationRequested)
                        break;
                }

                foreach (Comment item in collector.Comments)
                {
                    this.SaveException(item);
                    if (token.IsCancellationRequested)
                        break;
                    processed++;
                    if ((float)processed / total - reported >= 0.01f)
                    {
                        reported = (float)processed / total;
                        progress?.UpdateProgress(reported * 100f, null);
                    }
                }
            }

            this.hostStore.Flush(this.GetSessionGuid());
        }

        /// <summary>
        /// The in-memory mode is set before any check, so it changes even if EnsureOpen then
        /// throws. The database row and the connection store are updated only for a started session
        /// whose bucket has a database.
        /// </summary>
        public void UpdateDynamicDnsMode(DynamicDnsMode mode)
        {
            this.AssignDynamicDnsMode(mode);
            this.EnsureOpen();
            if (!this.HasStarted())
                return;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                if (lease.Count == 0)
                    return;
                lease.Oldest.ExecuteRead(this.WriteDynamicDnsMode);
            }

            this.hostStore.SetDynamicDnsMode(this.GetSessionGuid(), mode);
        }

        /// <summary>
        /// Sets the flag in memory first, then writes it to the oldest database and the connection
        /// store for a started session.
        /// </summary>
        public void UpdateLoaded(bool value)
        {
            this.SetLoaded(value);
            this.EnsureOpen();
            if (!this.HasStarted())
                return;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteRead(this.WriteLoaded);
            }

            this.hostStore.SetLoaded(this.GetSessionGuid(), value);
        }

        /// <summary>
        /// Rewrites the host's stored fields by its database id. It throws for a session that has
        /// not started, where SaveTargetHost returns quietly.
        /// </summary>
        public void UpdateHost(NetworkHost host)
        {
            this.EnsureOpen();
            if (!this.HasStarted())
                throw new SessionHasNotBeenPersistedException(StringTable.DecodedString315());
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        PostSaveCommand command = lease.Oldest.GetOrCreateHelper<PostSaveCommand>(true);
                        command.GetKey().Value = host.GetDbId();
                        command.GetTitle().Value = host.IPAddress.ToString();
                        command.GetBody().Value = host.HostName;
                        command.GetAuthor().Value = host.ToInfoString();
                        command.GetDate().Value = host.HostID;
                        command.GetStatus().Value = host.GetLastSeen();
                        ((CommandBase)command).ExecuteNonQuery();
                        transaction.Commit();
                    }
                });
            }
        }

        /// <summary>
        /// For a started session, inserts the target host when it has no database id yet, then
        /// stores its id against the session id, both in one transaction.
        /// </summary>
        public void SaveTargetHost(Hosts hosts)
        {
            this.EnsureOpen();
            if (!this.HasStarted())
                return;
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        if (hosts.TargetHost == null || hosts.TargetHost.GetDbId() == 0L)
                        {
                            HostInsert insert = lease.Oldest.GetOrCreateHelper<HostInsert>(true);
                            this.InsertHost(insert, hosts.TargetHost, hosts);
                        }

                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.LookupText708();
                            command.Parameters.AddWithValue(StringTable.LookupText709(), hosts.TargetHost.GetDbId());
                            command.Parameters.AddWithValue(StringTable.DecodedString356(), this.GetSessionId());
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        transaction.Commit();
                    }
                });
            }
        }

        /// <summary>
        /// Unlike the other Update methods, it does not check HasStarted; it writes whenever the
        /// bucket has a database.
        /// </summary>
        public void UpdatePersistenceMode(SessionPersistenceMode mode)
        {
            this.AssignPersistenceMode(mode);
            this.EnsureOpen();
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                if (lease.Count == 0)
                    return;
                lease.Oldest.ExecuteWrite(this.WritePersistenceMode);
                this.hostStore.SetPersistenceMode(this.GetSessionGuid(), mode);
            }
        }

        /// <summary>
        /// Writes bundle as compact JSON under id into the database AppPaths picks for its date,
        /// then sets that database's state value to the one GetExceptionBundles looks for. Failures
        /// are reported, not thrown.
        /// </summary>
        public void SaveExceptionBundle(long id, ExceptionBundle bundle)
        {
            CachedDatabase target = this.sessionStore.GetDatabaseFor(this.GetSessionGuid(), DateTimeExtensions.ToUnixTime(bundle.DateTimeOccured));
            try
            {
                target.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        ParameterizedQuery command = target.GetOrCreateHelper<ParameterizedQuery>(true);
                        command.SecondaryParameter.Value = bundle.ToJson(Formatting.None);
                        command.PrimaryParameter.Value = id;
                        ((CommandBase)command).ExecuteNonQuery();
                        transaction.Commit();
                    }
                });
                SqliteExtensions.UpsertPair(target, StringTable.DecodedString316(), StringTable.DecodedString187());
            }
            catch (Exception ex)
            {
                this.errorHandler?.Invoke(ex);
            }
        }

        /// <summary>
        /// Collects bundles from the databases whose state value marks them as holding bundles,
        /// scanning the lease in its order and stopping at the first database carrying the cleared
        /// state. A failure in one database is reported and the others are still read.
        /// </summary>
        public List<ExceptionBundle> GetExceptionBundles()
        {
            List<ExceptionBundle> bundles = new List<ExceptionBundle>();
            List<CachedDatabase> withBundles = new List<CachedDatabase>();
            FileBucket bucket = this.hostStore.GetBucket(this.GetSessionGuid());
            if (bucket == null)
                return bundles;
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                foreach (CachedDatabase database in lease)
                {
                    string state = SqliteExtensions.QueryScalarText(database, StringTable.DecodedString316());
                    if (!string.IsNullOrEmpty(state))
                    {
                        if (state == StringTable.DecodedString187())
                            withBundles.Add(database);
                        else if (state == StringTable.DecodedString317())
                            break;
                    }
                }

                if (!withBundles.Any())
                    return bundles;

                foreach (CachedDatabase database in withBundles)
                {
                    try
                    {
                        database.ExecuteRead(connection =>
                        {
                            TextQueryFirst query = database.GetOrCreateHelper<TextQueryFirst>(true);
                            using (IRecordReader reader = query.Execute())
                            {
                                IDataReader records = (IDataReader)reader;
                                while (records.Read())
                                {
                                    string json = records.GetString(records.GetOrdinal(StringTable.LookupText710()));
                                    if (!string.IsNullOrEmpty(json))
                                    {
                                        try
                                        {
                                            ExceptionBundle bundle = JsonConvert.DeserializeObject<ExceptionBundle>(json);
                                            bundles.Add(bundle);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A JSON parse error is wrapped and rethrown, which
                                            // ends the read of that database; bundles already
                                            // added from it stay in the list.
                                            throw new Exception(StringTable.LookupText711(), ex);
                                        }
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        this.errorHandler?.Invoke(ex);
                    }
                }
            }

            return bundles;
        }

        /// <summary>
        /// Runs the clearing command on every database, then sets the cleared state on every
        /// database except the oldest. GetExceptionBundles stops scanning at the first database
        /// with that state.
        /// </summary>
        public void ClearExceptionBundles()
        {
            FileBucket bucket = this.hostStore.GetBucket(this.GetSessionGuid());
            if (bucket == null)
                return;
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                foreach (CachedDatabase database in lease)
                {
                    database.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            TextQuerySecond command = database.GetOrCreateHelper<TextQuerySecond>(true);
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    });
                    if (!ReferenceEquals(database, lease.Oldest))
                        SqliteExtensions.UpsertPair(database, StringTable.DecodedString316(), StringTable.DecodedString317());
                }
            }
        }

        /// <summary>
        /// For each database, reads a scalar and runs the pruning command with limit only when that
        /// value is at most limit. DBNull skips the database, and an error in one database is
        /// reported before moving on.
        /// </summary>
        public void PruneBefore(long limit)
        {
            FileBucket bucket = this.hostStore.GetBucket(this.GetSessionGuid());
            if (bucket == null)
                return;
            using (FileBucket.BucketLease lease = bucket.Open())
            {
                foreach (CachedDatabase database in lease)
                {
                    try
                    {
                        object value = database.QueryRead<object>(connection =>
                        {
                            using (SqliteCommand command = connection.CreateCommand())
                            {
                                command.CommandText = StringTable.LookupText689();
                                object result = command.ExecuteScalar();
                                command.Parameters.Clear();
                                return result;
                            }
                        });
                        if (value == DBNull.Value)
                            continue;
                        // Convert.ToInt32 turns a null result into 0 and throws for values outside
                        // the int range, which the catch reports.
                        if (Convert.ToInt32(value) > limit)
                            continue;
                        database.ExecuteWrite(connection =>
                        {
                            using (SqliteTransaction transaction = connection.BeginTransaction())
                            {
                                SingleStringBindCommand command = database.GetOrCreateHelper<SingleStringBindCommand>(true);
                                command.FirstParameter.Value = limit;
                                command.ExecuteNonQuery();
                                transaction.Commit();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        this.errorHandler?.Invoke(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Switches to Magneto mode and records the remote key, remote id and start time in memory
        /// first, then in the oldest database. A write failure is reported, and the connection
        /// store is told about the download in either case.
        /// </summary>
        public void StartDownload(string remoteKey, long remoteId, long startedAt)
        {
            this.SetCollectorMode(CollectorMode.Magneto);
            this.SetRemoteId(remoteId);
            this.SetRemoteKey(remoteKey);
            this.SetDownloadStarted(startedAt);
            try
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    lease.Oldest.ExecuteWrite(connection =>
                    {
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = StringTable.LookupText712();
                            command.Parameters.AddWithValue(StringTable.DecodedString161(), this.GetRemoteKey());
                            command.Parameters.AddWithValue(StringTable.DecodedString165(), this.GetRemoteId());
                            command.Parameters.AddWithValue(StringTable.DecodedString164(), this.GetCollectorMode());
                            command.Parameters.AddWithValue(StringTable.LookupText588(), startedAt);
                            command.Parameters.AddWithValue(StringTable.DecodedString360(), this.GetSessionGuid());
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                this.errorHandler?.Invoke(ex);
            }

            this.hostStore.StartDownload(this.GetSessionGuid(), this.GetRemoteKey(), remoteId, startedAt);
        }

        /// <summary>
        /// Returns to Local mode, clears the remote id and key, writes that to the oldest database,
        /// reports a warning naming the session, and then tells the connection store. A write
        /// failure is reported and does not stop the remaining steps.
        /// </summary>
        public void StopDownload(string remoteKey)
        {
            this.SetCollectorMode(CollectorMode.Local);
            this.SetRemoteId(0L);
            this.SetRemoteKey(null);
            try
            {
                using (FileBucket.BucketLease lease = this.GetStorage().Open())
                {
                    lease.Oldest.ExecuteWrite(this.WriteStopDownload);
                }
            }
            catch (Exception ex)
            {
                this.errorHandler?.Invoke(ex);
            }

            try
            {
                // The exception is thrown and caught at once, so the warning handler gets an
                // exception that carries a stack trace.
                throw new Exception(StringTable.DecodedString318() + this.GetSessionGuid());
            }
            catch (Exception ex)
            {
                this.warningHandler?.Invoke(ex);
            }

            this.hostStore.StopDownload(this.GetSessionGuid());
        }

        /// <summary>
        /// Sets, in one transaction on the oldest database, the counter stored under the name
        /// WriteSamples uses for sample ids.
        /// </summary>
        public void ResetSequence(long value)
        {
            using (FileBucket.BucketLease lease = this.GetStorage().Open())
            {
                lease.Oldest.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = StringTable.LookupText713();
                        command.Parameters.AddWithValue(StringTable.DecodedString23(), value);
                        command.Parameters.AddWithValue(StringTable.DecodedString31(), StringTable.DecodedString2());
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                });
            }
        }

        /// <summary>
        /// Inserts queued samples into target in one transaction. Items that already have a version
        /// are skipped with a warning. A dirty sample is preceded by a gap row from
        /// CreateGapSample, and each stored sample goes to OnSampleSaved before the commit.
        /// </summary>
        internal void WriteSamples(CachedDatabase target, IEnumerable<AppPaths.PendingSample> pending)
        {
            target.ExecuteWrite(connection =>
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    SampleSetInsert insert = target.GetOrCreateHelper<SampleSetInsert>(true);
                    foreach (AppPaths.PendingSample item in pending)
                    {
                        if (item.GetSample().Version > 0L)
                        {
                            this.warningHandler?.Invoke(new Exception(string.Format(StringTable.LookupText714(), item.GetSample().Version, StringTable.LookupText715())));
                        }
                        else
                        {
                            if (item.GetSample().IsDirty)
                            {
                                TimedEntry gap = this.CreateGapSample(item.GetSample());
                                this.InsertSample(insert, gap);
                            }

                            this.InsertSample(insert, item.GetSample());
                            this.OnSampleSaved(item.GetSample());
                        }
                    }

                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Works like the other overload, but each row, gap rows included, takes its id from the
        /// sample counter of sequenceSource through NextSequence. A write on sequenceSource stays
        /// open around the write on target.
        /// </summary>
        internal void WriteSamples(CachedDatabase target, CachedDatabase sequenceSource, IEnumerable<AppPaths.PendingSample> pending)
        {
            sequenceSource.ExecuteWrite(sequenceConnection =>
            {
                target.ExecuteWrite(connection =>
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        SampleSetWithIdInsert insert = target.GetOrCreateHelper<SampleSetWithIdInsert>(true);
                        foreach (AppPaths.PendingSample item in pending)
                        {
                            if (item.GetSample().Version > 0L)
                            {
                                this.warningHandler?.Invoke(new Exception(StringTable.LookupText716()));
                            }
                            else
                            {
                                if (item.GetSample().IsDirty)
                                {
                                    TimedEntry gap = this.CreateGapSample(item.GetSample());
                                    // The gap row takes the next id before the sample, so its id
                                    // is one below the sample's.
                                    insert.IdParameter.Value = this.NextSequence(sequenceSource, StringTable.DecodedString2());
                                    this.InsertSampleWithId(insert, gap);
                                }

                                insert.IdParameter.Value = this.NextSequence(sequenceSource, StringTable.DecodedString2());
                                this.InsertSampleWithId(insert, item.GetSample());
                                this.OnSampleSaved(item.GetSample());
                            }
                        }

                        transaction.Commit();
                    }
                });
            });
        }

        /// <summary>
        /// Records the sample for CreateGapSample before raising SampleSaved.
        /// </summary>
        private void OnSampleSaved(TimedEntry sample)
        {
            this.lastSample = sample;
            this.SampleSaved?.Invoke(sample);
        }

        /// <summary>
        /// Builds a gap row on the sample's route with the gap marker on every hop, timed one
        /// duration before the sample.
        /// </summary>
        private TimedEntry CreateGapSample(TimedEntry sample)
        {
            TimedEntry gap = new TimedEntry(sample.Entry);
            gap.Timestamp = sample.Timestamp.Subtract(sample.Duration);
            gap.Duration = sample.Duration;
            gap.IsPinned = true;
            // If the last stored sample lies at or after that time but before the sample, the gap
            // is moved 1 ms past it. Example: sample at 10:00:10 with a 5-second duration gives
            // 10:00:05; a last stored sample at 10:00:07 moves the gap to 10:00:07.001.
            if (this.lastSample != null && gap.Timestamp <= this.lastSample.Timestamp && this.lastSample.Timestamp < sample.Timestamp)
                gap.Timestamp = this.lastSample.Timestamp.AddMilliseconds(1.0);
            foreach (KeyValuePair<ushort, NetworkHost> hop in gap.Entry.Hops)
                gap.Hosts[hop.Key] = FloatComparer.Gap;
            return gap;
        }

        /// <summary>
        /// Builds Migrations and RequiredTables once, before the type is first used. The seven
        /// migration entries take their labels and tags from string-table values, and the last
        /// three are marked locked.
        /// </summary>
        static SessionStore()
        {
            List<SquadMetadata> migrations = new List<SquadMetadata>();

            SquadMetadata first = new SquadMetadata();
            first.Label = StringTable.DecodedString319();
            first.Tags.Add(StringTable.DecodedString320());
            migrations.Add(first);

            SquadMetadata second = new SquadMetadata();
            second.Label = StringTable.DecodedString321();
            second.Tags.Add(StringTable.DecodedString322());
            migrations.Add(second);

            SquadMetadata third = new SquadMetadata();
            third.Label = StringTable.DecodedString2();
            third.Tags.Add(StringTable.DecodedString323());
            migrations.Add(third);

            SquadMetadata fourth = new SquadMetadata();
            fourth.Label = StringTable.DecodedString324();
            fourth.Tags.Add(StringTable.DecodedString325());
            migrations.Add(fourth);

            SquadMetadata fifth = new SquadMetadata();
            fifth.Label = StringTable.DecodedString108();
            fifth.Tags.Add(StringTable.DecodedString141());
            fifth.Tags.Add(StringTable.DecodedString326());
            fifth.IsLocked = true;
            migrations.Add(fifth);

            SquadMetadata sixth = new SquadMetadata();
            sixth.Label = StringTable.DecodedString112();
            sixth.Tags.Add(StringTable.DecodedString327());
            sixth.Tags.Add(StringTable.DecodedString328());
            sixth.IsLocked = true;
            migrations.Add(sixth);

            SquadMetadata seventh = new SquadMetadata();
            seventh.Label = StringTable.DecodedString115();
            seventh.Tags.Add(StringTable.DecodedString329());
            seventh.Tags.Add(StringTable.DecodedString330());
            seventh.IsLocked = true;
            migrations.Add(seventh);

            Migrations = migrations;

            RequiredTables = new Dictionary<string, string[]>
            {
                {
                    StringTable.DecodedString201(), new[]
                    {
                        StringTable.DecodedString202(), StringTable.DecodedString203(), StringTable.DecodedString204(), StringTable.DecodedString331(),
                        StringTable.DecodedString206(), StringTable.DecodedString207(), StringTable.DecodedString208(), StringTable.DecodedString209(),
                        StringTable.DecodedString210(), StringTable.DecodedString211(), StringTable.DecodedString212(), StringTable.DecodedString213(),
                        StringTable.DecodedString214(), StringTable.DecodedString332(), StringTable.DecodedString215()
                    }
                },
                { StringTable.DecodedString324(), new[] { StringTable.DecodedString202(), StringTable.DecodedString333(), StringTable.DecodedString334() } },
                { StringTable.DecodedString2(), new[] { StringTable.DecodedString202(), StringTable.DecodedString335(), StringTable.DecodedString336(), StringTable.DecodedString337() } },
                { StringTable.DecodedString321(), new[] { StringTable.DecodedString335(), StringTable.DecodedString338(), StringTable.DecodedString339() } },
                {
                    StringTable.DecodedString319(), new[]
                    {
                        StringTable.DecodedString202(), StringTable.DecodedString340(), StringTable.DecodedString341(), StringTable.DecodedString342(),
                        StringTable.DecodedString343(), StringTable.DecodedString344()
                    }
                },
                {
                    StringTable.DecodedString311(), new[]
                    {
                        StringTable.DecodedString109(), StringTable.DecodedString110(), StringTable.DecodedString345(), StringTable.DecodedString346(),
                        StringTable.DecodedString347(), StringTable.DecodedString348(), StringTable.DecodedString349()
                    }
                },
                { StringTable.DecodedString239(), new[] { StringTable.DecodedString109(), StringTable.DecodedString218(), StringTable.DecodedString222(), StringTable.DecodedString223() } },
                { StringTable.DecodedString108(), new[] { StringTable.DecodedString109(), StringTable.DecodedString110(), StringTable.DecodedString111() } },
                { StringTable.DecodedString112(), new[] { StringTable.DecodedString109(), StringTable.DecodedString113(), StringTable.DecodedString114() } },
                {
                    StringTable.DecodedString115(), new[]
                    {
                        StringTable.DecodedString109(), StringTable.DecodedString116(), StringTable.DecodedString117(), StringTable.DecodedString118(),
                        StringTable.DecodedString119(), StringTable.DecodedString120(), StringTable.DecodedString121(), StringTable.DecodedString122(),
                        StringTable.DecodedString123(), StringTable.DecodedString124(), StringTable.DecodedString125()
                    }
                },
                { StringTable.DecodedString258(), new[] { StringTable.DecodedString259(), StringTable.DecodedString260() } },
                { StringTable.DecodedString350(), new[] { StringTable.DecodedString109(), StringTable.DecodedString351(), StringTable.DecodedString352() } }
            };
        }

        /// <summary>
        /// Writes every session field held in memory, keyed by guid and id, in one transaction.
        /// Enum values are stored as ints and the loaded flag as 1 or 0.
        /// </summary>
        private void WriteSessionRow(SqliteConnection connection)
        {
            using (SqliteTransaction transaction = connection.BeginTransaction())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString353();
                command.Parameters.AddWithValue(StringTable.DecodedString164(), (int)this.GetCollectorMode());
                command.Parameters.AddWithValue(StringTable.DecodedString158(), (int)this.GetPersistenceMode());
                command.Parameters.AddWithValue(StringTable.DecodedString160(), (int)this.GetDynamicDnsMode());
                command.Parameters.AddWithValue(StringTable.DecodedString167(), this.IsLoaded() ? 1 : 0);
                command.Parameters.AddWithValue(StringTable.DecodedString157(), this.GetDisplayName());
                command.Parameters.AddWithValue(StringTable.DecodedString19(), this.GetSessionGuid());
                command.Parameters.AddWithValue(StringTable.DecodedString354(), this.GetSessionId());
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Runs without its own transaction; UpdateDynamicDnsMode passes it to ExecuteRead.
        /// </summary>
        private void WriteDynamicDnsMode(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString355();
                command.Parameters.AddWithValue(StringTable.DecodedString160(), (int)this.GetDynamicDnsMode());
                command.Parameters.AddWithValue(StringTable.DecodedString356(), this.GetSessionId());
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Runs without its own transaction, in the same way as WriteDynamicDnsMode.
        /// </summary>
        private void WriteLoaded(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString357();
                command.Parameters.AddWithValue(StringTable.DecodedString167(), this.IsLoaded() ? 1 : 0);
                command.Parameters.AddWithValue(StringTable.DecodedString356(), this.GetSessionId());
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Runs without its own transaction; UpdatePersistenceMode passes it to ExecuteWrite.
        /// </summary>
        private void WritePersistenceMode(SqliteConnection connection)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = StringTable.DecodedString358();
                command.Parameters.AddWithValue(StringTable.DecodedString158(), (int)this.GetPersistenceMode());
                command.Parameters.AddWithValue(StringTable.DecodedString356(), this.GetSessionId());
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        private void WriteStopDownload(SqliteConnection connection)
        {
            using (SqliteTransaction transaction = connection.BeginTransaction())
            using (SqliteCommand command = connection.CreateCommand())
            {
                // The guid goes into the command text after a string-table replacement, and it is
                // also bound as a parameter. A null guid becomes empty in the text.
                string escapedGuid = (this.GetSessionGuid() ?? string.Empty).Replace(StringTable.DecodedString78(), StringTable.DecodedString135());
                command.CommandText = StringTable.DecodedString359() + escapedGuid + StringTable.DecodedString78();
                command.Parameters.AddWithValue(StringTable.DecodedString360(), this.GetSessionGuid());
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }
    }
}
