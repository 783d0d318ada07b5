/*
 * Static SQLite helpers write key/value records, run schema setup, purge rows for selected ids and
 * remove one column from a table, with all SQL text drawn from StringTable. Some helpers work
 * through a CachedDatabase (its IsTemporaryMode check, ExecuteWrite and QueryRead), while others
 * run on a SqliteConnection the caller has already opened. CheckSchemaVersion builds on
 * QueryScalarText and UpsertPair, PurgeRows hands its qualifying ids to PurgeRowsBatch before
 * committing, and DropColumn relies on GetColumns and GetCreateSql to rebuild a table's
 * definition. SqliteDatabase wraps a connection string and a reader/writer lock, opening a fresh
 * connection for each callback.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using c;
using App.Strings;
using Lookups;
using App.Metrics;

namespace DataAccess
{

    /// <summary>
    /// Of the methods here, only UpsertKeyValue, UpsertPair, PurgeRows and DropColumn begin their
    /// own transaction; the rest run on whatever state the caller's connection is in.
    /// </summary>
    public static class SqliteExtensions
    {

        /// <summary>
        /// 插入或更新一条文档数据
        /// </summary>
        /// <remarks>注意只能添加顶层属性，不能添加子属性</remarks>
        public static void UpsertKeyValue(CachedDatabase database, long rowId, string key, object payload)
        {
            // The key is spliced into the command text while the row id and payload are bound as
            // parameters, so the key must already be valid inside that statement. Unlike
            // UpsertPair, there is no temporary-mode check, so every call reaches ExecuteWrite.
            database.ExecuteWrite(connection =>
            {
                using var transaction = connection.BeginTransaction();
                using var command = connection.CreateCommand();
                command.CommandText = StringTable.LookupText455() + key + StringTable.LookupText456();
                command.Parameters.AddWithValue(StringTable.DecodedString354(), rowId);
                command.Parameters.AddWithValue(StringTable.LookupText457(), payload);
                _ = command.ExecuteNonQuery();

                transaction?.Commit();
            });
        }

        public static string QueryScalarText(CachedDatabase database, string name)
        {
            // In temporary mode no query runs and the result is the empty string, which
            // CheckSchemaVersion treats as a missing value.
            if (database.IsTemporaryMode())
            {
                return string.Empty;
            }
            // The helper is fetched and its parameter set before QueryRead is entered; the
            // delegate ignores the connection QueryRead passes and runs the helper's own query,
            // passing string.Empty as the fallback for a missing result.
            var lookup = database.GetOrCreateHelper<SingleStringLookupCommand>(true);
            lookup.FirstParameter.Value = name;

            return database.QueryRead(_ =>
            {
                return ScalarConverter.ToValue<string>(lookup.QueryScalar(), string.Empty);
            });
        }

        /// <summary>
        /// 插入或更新一条文档数据
        /// </summary>
        public static bool UpsertPair(CachedDatabase database, string name, string value)
        {
            // Temporary mode reports success without writing; every path that does not throw
            // returns true.
            if (database.IsTemporaryMode())
            {
                return true;
            }
            database.ExecuteWrite(connection =>
            {
                using var transaction = connection.BeginTransaction();
                using var command = connection.CreateCommand();
                command.CommandText = StringTable.LookupText458();
                command.Parameters.AddWithValue(StringTable.LookupText459(), name);
                command.Parameters.AddWithValue(StringTable.LookupText457(), value);
                _ = command.ExecuteNonQuery();

                transaction?.Commit();
            });

            return true;
        }


        public static void CreateIndexes(SqliteConnection connection, List<SquadMetadata> definitions)
        {
            using var command = connection.CreateCommand();
            // One command is reused: its text is replaced on each iteration, and each definition
            // produces exactly one statement.
            foreach (var sqlColumnDef in definitions)
            {
                string joinedTags = string.Join(StringTable.DecodedString49(), (IEnumerable<string>)sqlColumnDef.Tags);
                // The index name is the label followed by every tag, each preceded by the same
                // separator; for Label A and Tags [x, y] that is A, separator, x, separator, y.
                // With no tags it is the label plus one separator, and the column list is empty.
                string indexName = sqlColumnDef.Label + StringTable.DecodedString49() + joinedTags;
                string columnList = string.Join(StringTable.DecodedString50(), (IEnumerable<string>)sqlColumnDef.Tags);
                // IsLocked selects which of two fragments follows the leading text; the label and
                // the joined tag list are then placed into the rest of the statement.
                command.CommandText = (StringTable.DecodedString51() + (!sqlColumnDef.IsLocked ? StringTable.DecodedString52() : StringTable.DecodedString53()) + StringTable.DecodedString54() + indexName + StringTable.DecodedString55() + sqlColumnDef.Label + StringTable.DecodedString56() + columnList + StringTable.DecodedString57());
                _ = command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 创建表
        /// </summary>
        public static void CreateTables(SqliteConnection connection, Dictionary<string, string[]> tables)
        {
            using var command = connection.CreateCommand();
            foreach (var pair in tables)
            {
                // Each dictionary entry becomes one statement: the key fills the first format
                // slot, and its definitions, joined with the same separator used for index column
                // lists, fill the second.
                command.CommandText = string.Format(StringTable.DecodedString58(), (object)pair.Key, (object)string.Join(StringTable.DecodedString50(), pair.Value));
                _ = command.ExecuteNonQuery();
            }
        }

        public static void CreateSchema(SqliteConnection connection)
        {
            using var command = connection.CreateCommand();
            command.CommandText = StringTable.DecodedString59();
            _ = command.ExecuteNonQuery();
        }

        public static void DropSchema(SqliteConnection connection)
        {
            using var command = connection.CreateCommand();
            command.CommandText = StringTable.DecodedString60();
            command.ExecuteNonQuery();
        }

        public static void SetSchemaVersion(SqliteConnection connection, int value)
        {
            using var command = connection.CreateCommand();
            // The integer is formatted directly into the statement text rather than bound as a
            // parameter.
            command.CommandText = string.Format(StringTable.DecodedString61(), value);
            command.ExecuteNonQuery();
        }

        public static void CreateAuxiliaryTables(SqliteConnection connection)
        {
            using var command = connection.CreateCommand();
            // Two fixed statements run in this order on the same command.
            command.CommandText = StringTable.DecodedString62();
            _ = command.ExecuteNonQuery();
            command.CommandText = StringTable.DecodedString63();
            _ = command.ExecuteNonQuery();
        }

        /// <summary>
        /// 删除管理器中 表为空，或未引用的表，并返回删除数
        /// </summary>
        public static long PurgeRows(SqliteConnection connection, CompletionHandler callback)
        {
            long affRows = 0;

            using (var trans = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                // The first query yields rows of three integers, an id and two counts; an id
                // qualifies only when the second column strictly exceeds the third, so (7, 10, 4)
                // qualifies and (8, 3, 3) does not.
                command.CommandText = StringTable.DecodedString64();
                var clearIds = new List<long>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var id = dr.GetInt64(0);
                        var table_rows = dr.GetInt64(1);
                        var rows = dr.GetInt64(2);

                        if (table_rows > rows)
                        {
                            clearIds.Add(id);
                        }
                    }
                }
                // When nothing qualifies, the method returns before any write, and the transaction
                // is disposed without a commit.
                if (clearIds.Count == 0) { return 0; }

                command.CommandText = StringTable.DecodedString65();
                // One parameterised statement runs per id, and the affected rows are summed into
                // the return value; parameters are cleared after each run so the next AddWithValue
                // does not add a second parameter with the same name.
                foreach (var id in clearIds)
                {
                    command.Parameters.AddWithValue(StringTable.DecodedString66(), id);
                    affRows += command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                // PurgeRowsBatch runs on the same connection before the commit, so its callback
                // fires while this transaction is still open; its affected-row count reaches only
                // the callback, never the value returned here.
                PurgeRowsBatch(connection, clearIds, callback);
                trans?.Commit();
            }

            return affRows;
        }

        /// <summary>
        /// 删除一组表
        /// </summary>
        public static void PurgeRowsBatch(SqliteConnection connection, IEnumerable<long> tableIds, CompletionHandler callback)
        {
            // Errors are collected rather than thrown: the inner catch records a failure for one
            // id and moves on to the next, and the outer catch records a failure raised while
            // enumerating tableIds.
            var ex = new List<Exception>();
            int affRows = 0;
            var ids = new List<long>();
            try
            {
                foreach (var clearId in tableIds)
                {
                    try
                    {
                        using var command = connection.CreateCommand();

                        command.CommandText = StringTable.DecodedString67();
                        command.Parameters.AddWithValue(StringTable.DecodedString68(), clearId);
                        var rootpage = ScalarConverter.ToValue<int>(command.ExecuteScalar(), 0);
                        command.Parameters.Clear();

                        command.CommandText = StringTable.DecodedString69();
                        command.Parameters.AddWithValue(StringTable.DecodedString68(), clearId);
                        // This second lookup, 0 when missing or unconvertible by ScalarConverter,
                        // is bound alongside the id in both of the following statements.
                        var schema_version = ScalarConverter.ToValue<int>(command.ExecuteScalar(), 0);
                        command.Parameters.Clear();

                        command.CommandText = StringTable.DecodedString70();
                        command.Parameters.AddWithValue(StringTable.DecodedString68(), clearId);
                        command.Parameters.AddWithValue(StringTable.DecodedString71(), schema_version);

                        using (var dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // ids accumulates across all tables, so the callback receives one
                                // combined list rather than one list per table.
                                ids.Add(dr.GetInt64(0));
                            }
                        }

                        command.Parameters.Clear();

                        command.CommandText = StringTable.DecodedString72();
                        command.Parameters.AddWithValue(StringTable.DecodedString68(), clearId);
                        command.Parameters.AddWithValue(StringTable.DecodedString71(), schema_version);

                        // affRows totals the affected rows over every id whose statements did not
                        // fail.
                        affRows += command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                    catch (Exception exa)
                    {
                        ex.Add(exa);
                    }
                }
            }
            catch (Exception exc)
            {
                ex.Add(exc);
            }

            // The callback is skipped when nothing was affected and nothing failed; when invoked,
            // it gets the original tableIds, the gathered ids, the total count and the collected
            // errors.
            if (affRows > 0 || ex.Count > 0)
            {
                callback?.Invoke(tableIds, ids, affRows, ex.ToArray());
            }
        }

        /// <summary>
        /// 设置数据库版本，判断版本是否支持（根据业务需求）
        /// </summary>
        public static void CheckSchemaVersion(CachedDatabase database, int maxVersion, int currentVersion)
        {
            // An empty result, which also arises in temporary mode, means no version is stored
            // yet: the current version is written and no comparison is made.
            var stored = QueryScalarText(database, StringTable.DecodedString73());
            if (string.IsNullOrEmpty(stored))
            {
                UpsertPair(database, StringTable.DecodedString73(), string.Format(StringTable.DecodedString74(), (object)currentVersion));
                return;
            }

            // Convert.ToInt32 throws FormatException on non-numeric text. Only a stored version
            // above maxVersion is rejected: with maxVersion 3, a stored 5 throws while a stored 2
            // passes, and the stored value is not updated to currentVersion.
            int storedVersion = Convert.ToInt32(stored);
            if (storedVersion > maxVersion)
            {
                throw new Exception(StringTable.DecodedString75() + database.GetFilePath() + StringTable.DecodedString76());
            }
        }

        /// <summary>
        /// 获取表的所有创建语句
        /// </summary>
        /// <param name="connection">连接</param>
        /// <param name="table">表名</param>
        private static string GetCreateSql(SqliteConnection connection, string table)
        {
            using var command = connection.CreateCommand();
            command.CommandText = StringTable.DecodedString77() + table + StringTable.DecodedString78();
            var reader = command.ExecuteReader();
            // Throws when the query returns no rows; otherwise only the named column of the first
            // row is read and returned as a string.
            if (!reader.HasRows)
            {
                throw new Exception(StringTable.DecodedString79() + table + StringTable.DecodedString80());
            }

            if (reader.Read())
            {
                return (string)reader[StringTable.DecodedString81()];
            }
            else
            {
                throw new Exception(StringTable.DecodedString79() + table + StringTable.DecodedString82());
            }
        }

        /// <summary>
        /// 获取表的所有字段
        /// </summary>
        /// <param name="connection">连接</param>
        /// <param name="table">表名</param>
        private static List<string> GetColumns(SqliteConnection connection, string table)
        {
            using var command = connection.CreateCommand();
            command.CommandText = StringTable.DecodedString83() + table + StringTable.DecodedString84();
            // Collects the named column from every returned row in reader order; an empty result
            // throws the same way GetCreateSql does.
            var reader = command.ExecuteReader();
            if (!reader.HasRows)
            {
                throw new Exception(StringTable.DecodedString79() + table + StringTable.DecodedString80());
            }

            var columns = new List<string>();

            while (reader.Read())
            {
                columns.Add((string)reader[StringTable.DecodedString85()]);
            }

            return columns;
        }

        /// <summary>
        /// 删除表的某个字段 
        /// </summary>
        public static void DropColumn(SqliteConnection connection, string table, string column)
        {
            // List.Remove drops only the first exact, case-sensitive match; if the column is
            // absent, the list is unchanged and every column is kept.
            var columns = GetColumns(connection, table);
            _ = columns.Remove(column);
            // Each surviving name is wrapped on both sides by the same delimiter, and the wrapped
            // names are joined into one list that a later statement uses twice.
            string columnList = string.Join(StringTable.DecodedString86(), columns.Select(name => StringTable.LookupText461() + name + StringTable.LookupText461()));
            string createSql = GetCreateSql(connection, table);

            // The body is the text strictly between the first opening marker and the last closing
            // marker; with openIndex 12 and closeIndex 40, Substring(13, 27) yields characters 13
            // through 39.
            int openIndex = createSql.IndexOf(StringTable.DecodedString87(), StringComparison.Ordinal);
            int closeIndex = createSql.LastIndexOf(StringTable.DecodedString57(), StringComparison.Ordinal);
            string body = createSql.Substring(openIndex + 1, closeIndex - 1 - openIndex);
            // Definitions are split on commas, and any whose trimmed text starts with the column
            // name inside its delimiters is dropped; the remaining definitions are rejoined.
            string newBody = string.Join(StringTable.DecodedString34(), body.Split(',').Where(definition => !definition.TrimStart().StartsWith(StringTable.LookupText460() + column + StringTable.LookupText460())));

            // Every schema statement below runs under this transaction; any exception rolls it
            // back and is rethrown.
            var transaction = connection.BeginTransaction();
            try
            {
                using SqliteCommand command = connection.CreateCommand();

                command.CommandText = StringTable.DecodedString88() + table + StringTable.DecodedString78();
                // The id stays 0 when the lookup returns no row, and the final statement that uses
                // it is then skipped.
                long id = 0;
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        id = (long)dr[0];
                    }
                }

                // The backup name is the table name plus a fixed suffix.
                var backupTable = table + StringTable.DecodedString89();

                // The statements run in a fixed order: one on the backup name, one on the table
                // and backup names, one built from the filtered definitions, then one using the
                // surviving column list twice together with the backup name.
                command.CommandText = StringTable.DecodedString90() + backupTable + StringTable.DecodedString91();
                _ = command.ExecuteNonQuery();

                command.CommandText = StringTable.DecodedString92() + table + StringTable.DecodedString93() + backupTable + StringTable.DecodedString91();
                _ = command.ExecuteNonQuery();

                command.CommandText = StringTable.DecodedString94() + table + StringTable.DecodedString95() + newBody + StringTable.DecodedString84();
                _ = command.ExecuteNonQuery();

                command.CommandText = StringTable.DecodedString96() + table + StringTable.DecodedString87() + columnList + StringTable.DecodedString97() + columnList + StringTable.DecodedString98() + backupTable + StringTable.DecodedString91();
                _ = command.ExecuteNonQuery();

                if (id != 0)
                {
                    command.CommandText = StringTable.DecodedString99() + id.ToString() + StringTable.DecodedString100() + table + StringTable.DecodedString78();
                    _ = command.ExecuteNonQuery();
                }

                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }

            // After the commit, the caller's connection is closed and reopened, so it leaves this
            // method open but in a new session; the final query on the table runs there, its
            // result is discarded, and any error it raises reaches the caller.
            connection.Close();
            connection.Open();

            using SqliteCommand checkCommand = connection.CreateCommand();
            checkCommand.CommandText = StringTable.DecodedString101() + table + StringTable.DecodedString102();
            _ = checkCommand.ExecuteScalar();
        }

    }

    /// <summary>
    /// 数据库
    /// </summary>
    public class SqliteDatabase : ConnectionProviderBase<SqliteConnection>
    {
        /// <summary>
        /// Each call opens a new connection from this string and disposes it when the callback
        /// returns.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// All five entry points share this lock: read methods take the read lock and may run
        /// together, while write methods take the write lock and exclude readers and other writers.
        /// With the default no-recursion policy, calling any of these methods from inside one of
        /// their callbacks on the same thread throws LockRecursionException instead of waiting.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim syncLock = new System.Threading.ReaderWriterLockSlim();

        public SqliteDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        #region "打开连接"

        /// <summary>
        /// 读
        /// </summary>
        public void ExecuteRead(Action<SqliteConnection> action, bool option = false)
        {
            // The lock is taken before the connection opens and released in finally after the
            // connection is disposed, so a failing Open or callback still releases it.
            syncLock.EnterReadLock();
            try
            {
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                action.Invoke(connection);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// 读
        /// </summary>
        public T QueryRead<T>(Func<SqliteConnection, T> query, bool option = false)
        {
            syncLock.EnterReadLock();
            try
            {
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                // The result is returned after the connection is disposed and the lock released,
                // so it must not be a reader or any object that still needs the connection.
                return query.Invoke(connection);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// 写
        /// </summary>
        public void ExecuteWriteExclusive(Action<SqliteConnection> action, bool option = false)
        {
            // Takes the same write lock as ExecuteWrite, so it blocks all readers and writers for
            // the whole callback.
            syncLock.EnterWriteLock();
            try
            {
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                action.Invoke(connection);
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 写
        /// </summary>
        public void ExecuteWrite(Action<SqliteConnection> action, bool option = false)
        {
            // Opening the connection, running the callback and disposing the connection all happen
            // while the write lock is held.
            syncLock.EnterWriteLock();
            try
            {
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                action.Invoke(connection);
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 写
        /// </summary>
        public T QueryWrite<T>(Func<SqliteConnection, T> query, bool option = false)
        {
            // Works like QueryRead but under the write lock, so a callback that writes can still
            // return a value.
            syncLock.EnterWriteLock();
            try
            {
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                return query.Invoke(connection);
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        #endregion


    }
}
