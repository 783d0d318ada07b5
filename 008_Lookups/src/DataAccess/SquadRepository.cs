using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using App.Strings;
using Microsoft.Data.Sqlite;
using App.Metrics;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace DataAccess
{
	class SquadRepository : ISquadManager
	{
		private readonly CachedDatabase _sqliteStorage;
		private readonly Action<Exception> _exceptionHandler;

		public SquadRepository(CachedDatabase sqliteStorage, Action<Exception> exceptionHandler)
		{
			_sqliteStorage = sqliteStorage;
			_exceptionHandler = exceptionHandler;
		}

		/// <summary>
		/// Makes the squads' tables where they are missing.
		/// </summary>
		public static void CreateTables(SqliteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "CREATE TABLE IF NOT EXISTS squads (squad_id INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT NOT NULL UNIQUE, created_timestamp INTEGER NOT NULL, description TEXT NOT NULL DEFAULT '');"
					+ "CREATE TABLE IF NOT EXISTS squad_session (squad_id INTEGER NOT NULL, session_id TEXT NOT NULL, config_id TEXT NOT NULL DEFAULT '', trace_interval INTEGER NOT NULL DEFAULT 0, running_state INTEGER NOT NULL DEFAULT 0);"
					+ "CREATE TABLE IF NOT EXISTS squad_summary (squad_summary_id INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT NOT NULL, description TEXT NOT NULL DEFAULT '', squad_id INTEGER NOT NULL, squad_summary_all_hosts INTEGER NOT NULL DEFAULT 0, created_timestamp DEFAULT CURRENT_TIMESTAMP);"
					+ "CREATE TABLE IF NOT EXISTS squad_summary_entry (squad_summary_entry_id INTEGER PRIMARY KEY AUTOINCREMENT, squad_summary_id INTEGER NOT NULL, squad_id INTEGER NOT NULL DEFAULT 0, session_id TEXT NOT NULL, host_id INTEGER NOT NULL DEFAULT 0);"
					+ "CREATE TABLE IF NOT EXISTS messages (message_id INTEGER PRIMARY KEY AUTOINCREMENT);"
					+ "CREATE TABLE IF NOT EXISTS message_receipts (message_id INTEGER NOT NULL, squad_id INTEGER NOT NULL);";
				command.ExecuteNonQuery();
			}
		}

		public ISquad[] GetAllSquads()
		{
			List<ISquad> squads = new List<ISquad>();
			squads = _sqliteStorage.QueryRead(con => GetAllNonParameterizedSquads(con));
			squads.Sort((x, y) => { return (int)(y.CreatedTimestamp - x.CreatedTimestamp).TotalSeconds; });
			return squads.ToArray();
		}

		public void DeleteSquad(int squadId)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.Parameters.AddWithValue("$squad_id", squadId);

					command.CommandText = "DELETE FROM messages WHERE message_id IN (SELECT message_receipts.message_id FROM message_receipts WHERE message_receipts.squad_id = $squad_id);";
					command.ExecuteNonQuery();

					command.CommandText = "DELETE FROM message_receipts WHERE squad_id = $squad_id;";
					command.ExecuteNonQuery();

					command.CommandText = StringTable.LookupText719();
					command.ExecuteNonQuery();

					command.CommandText = "DELETE FROM squads WHERE squad_id = $squad_id;";
					command.ExecuteNonQuery();

				}
			});
		}

		public ISquadSession[] GetSquadSessions(int squadId)
		{
			CachedDatabase sqliteStorage = _sqliteStorage;
			var actionWithResult = new Func<SqliteConnection, List<ISquadSession>>(sqliteConnection =>
			{
				var outList = new List<ISquadSession>();
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "SELECT rowid, session_id, config_id, trace_interval, running_state FROM squad_session WHERE squad_id = $squad_id;";
					command.Parameters.AddWithValue("$squad_id", squadId);

					using (SqliteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							try
							{
								var ss = new SquadSession {
									DbID = reader.GetInt32(reader.GetOrdinal("rowid")),
									SquadDbID = squadId,
									SessionID = reader.GetString(reader.GetOrdinal("session_id")),
									ConfigID = reader.GetString(reader.GetOrdinal("config_id")),
									TraceInterval = reader.GetInt32(reader.GetOrdinal("trace_interval")),
									RunningState = reader.GetInt32(reader.GetOrdinal("running_state"))
								};
								outList.Add(ss);
							}
							catch (Exception e)
							{
								_exceptionHandler(e);
							}
						}
					}
				}


				return outList;
			});

			List<ISquadSession> sessions = sqliteStorage.QueryRead(actionWithResult);
			return sessions.ToArray();
		}

		public void SaveSquad(ISquad squad)
		{
			CachedDatabase sqliteStorage = _sqliteStorage;
			var action = new Action<SqliteConnection>(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.Parameters.AddWithValue("$guid", squad.Guid.ToString());
					command.Parameters.AddWithValue("$created_timestamp", squad.CreatedTimestamp.ToUnixTime());
					command.Parameters.AddWithValue("$description", squad.Description);

					if (squad.DbID == 0)
					{
						command.CommandText = "INSERT INTO squads(guid, created_timestamp, description) VALUES($guid, $created_timestamp, $description);";
						command.ExecuteNonQuery();
						command.Parameters.Clear();
						squad.DbID = sqliteConnection.GetLastInsertId();
					}
					else
					{
						command.Parameters.AddWithValue("$squad_id", squad.DbID);

						command.CommandText = "UPDATE squads SET guid = $guid, created_timestamp = $created_timestamp, description = $description WHERE squad_id = $squad_id;";
						command.ExecuteNonQuery();
						command.Parameters.Clear();
					}

				}
			});
			sqliteStorage.ExecuteWrite(action);
		}

		public ISquad GetSquadByGuid(string guid)
		{
			CachedDatabase sqliteStorage = _sqliteStorage;
			var actionWithResult = new Func<SqliteConnection, Squad>(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "SELECT squad_id, created_timestamp, description FROM squads WHERE guid = $guid;";
					command.Parameters.AddWithValue("$guid", guid);
					using (SqliteDataReader reader = command.ExecuteReader())
					{
						if (!reader.Read())
						{
							return null;
						}
						Squad outSquad = new Squad()
						{
							Guid = Guid.Parse(guid),
							DbID = reader.GetInt32(reader.GetOrdinal("squad_id")),
							Description = reader.GetString(reader.GetOrdinal("description")),
							CreatedTimestamp = reader.GetInt64(reader.GetOrdinal("created_timestamp")).FromUnixTime()
						};
						return outSquad;
					}
				}
			});
			return sqliteStorage.QueryRead(actionWithResult);
		}

		public void RemoveSquadSession(int squadId)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.Parameters.AddWithValue("$rowid", squadId);

					command.CommandText = "DELETE FROM squad_session WHERE rowid = $rowid";
					command.ExecuteNonQuery();

				}
			});

		}

		public void AssignSquadMember(string guid, int squadId)
		{
			var action = new Action<SqliteConnection>(sqliteConnection =>
			{
				using (SqliteCommand command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "DELETE FROM squad_session WHERE session_id = $session_id;";
					command.Parameters.AddWithValue("$session_id", guid);
					command.Parameters.AddWithValue("$squad_id", squadId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();

					command.CommandText = "INSERT INTO squad_session(squad_id, session_id) VALUES($squad_id, $session_id);";
					command.Parameters.AddWithValue("$session_id", guid);
					command.Parameters.AddWithValue("$squad_id", squadId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();
				}

			});
			_sqliteStorage.ExecuteWrite(action);
		}

		public void DeleteSquadByGuid(string guid)
		{
			var act = new Action<SqliteConnection>(sqliteConnection =>
			{
				using (SqliteCommand command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "DELETE FROM squad_session WHERE session_id = $session_id;";
					command.Parameters.AddWithValue("$session_id", guid);
					command.ExecuteNonQuery();
					command.Parameters.Clear();

					command.CommandText = StringTable.LookupText470();
					command.Parameters.AddWithValue("$session_id", guid);
					command.ExecuteNonQuery();
					command.Parameters.Clear();
				}
			});
			_sqliteStorage.ExecuteWrite(act);
		}

		public void SaveSquadSession(ISquadSession session)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (SqliteCommand command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "UPDATE squad_session SET config_id = $config_id, trace_interval = $trace_interval, session_id = $session_id, squad_id = $squad_id, running_state = $running_state WHERE rowid = $rowid;";
					command.Parameters.AddWithValue("$config_id", session.ConfigID);
					command.Parameters.AddWithValue("$trace_interval", session.TraceInterval);
					command.Parameters.AddWithValue("$session_id", session.SessionID);
					command.Parameters.AddWithValue("$squad_id", session.SquadDbID);
					command.Parameters.AddWithValue("$running_state", session.RunningState);
					command.Parameters.AddWithValue("$rowid", session.DbID);

					if (command.ExecuteNonQuery() == 0)
					{
						command.CommandText = "INSERT INTO squad_session(config_id, trace_interval, session_id, squad_id, running_state) VALUES($config_id, $trace_interval, $session_id, $squad_id, $running_state);";
						command.ExecuteNonQuery();
						session.DbID = sqliteConnection.GetLastInsertId();
					}
					command.Parameters.Clear();
				}
			});
		}

		public void SaveSquadSummaryEntry(ISquadSummaryEntry entry)
		{
			_sqliteStorage.ExecuteWrite((Action<SqliteConnection>)(sqliteConnection =>
			{
				if (entry.SummaryDbID == 0)
				{
					throw new Exception("The Summary to which the entry belongs has not been saved");
				}

				using (var command = sqliteConnection.CreateCommand())
				{
					if (entry.DbID == 0)
					{
						command.CommandText = "INSERT INTO squad_summary_entry(squad_summary_id, squad_id, session_id, host_id) VALUES($squad_summary_id, $squad_id, $session_id, $host_id);";
						command.Parameters.AddWithValue("$squad_summary_id", entry.SummaryDbID);
						command.Parameters.AddWithValue("$squad_id", entry.SquadDbID);
						command.Parameters.AddWithValue("$session_id", entry.SessionID);
						command.Parameters.AddWithValue("$host_id", entry.HostID);
						command.ExecuteNonQuery();
						command.Parameters.Clear();
						entry.DbID = sqliteConnection.GetLastInsertId();
					}
					else
					{
						command.CommandText = "UPDATE squad_summary_entry SET squad_summary_id = $squad_summary_id, squad_id = $squad_id, session_id = $session_id, host_id = $host_id WHERE squad_summary_entry_id = $rowid;";
						command.Parameters.AddWithValue("$rowid", entry.DbID);
						command.Parameters.AddWithValue("$squad_summary_id", entry.SummaryDbID);
						command.Parameters.AddWithValue("$squad_id", entry.SquadDbID);
						command.Parameters.AddWithValue("$session_id", entry.SessionID);
						command.Parameters.AddWithValue("$host_id", entry.HostID);
						command.ExecuteNonQuery();
						command.Parameters.Clear();
					}
				}
			}));
		}

		public void SaveSquadSummary(ISquadSummary summary)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.Parameters.AddWithValue("$guid", summary.Guid.ToString());
					command.Parameters.AddWithValue("$description", summary.Description);
					command.Parameters.AddWithValue("$squad_id", summary.SquadDbID);
					command.Parameters.AddWithValue("$squad_summary_all_hosts", summary.IsAllTargets ? 1 : 0);

					if (summary.DbID == 0)
					{
						command.CommandText = "INSERT INTO squad_summary(guid, description, squad_id, squad_summary_all_hosts) VALUES($guid, $description, $squad_id, $squad_summary_all_hosts);";
						command.ExecuteNonQuery();
						command.Parameters.Clear();
						summary.DbID = sqliteConnection.GetLastInsertId();
					}
					else
					{
						command.Parameters.AddWithValue("$squad_summary_id", summary.DbID);

						command.CommandText = "UPDATE squad_summary SET guid = $guid, description = $description, squad_id = $squad_id, squad_summary_all_hosts = $squad_summary_all_hosts WHERE squad_summary_id = $squad_summary_id;";
						command.ExecuteNonQuery();
						command.Parameters.Clear();
					}
				}
			});
		}

		public ISquadSummary[] GetSquadSummaries(int squadId)
		{
			var summaries = _sqliteStorage.QueryRead(sqliteConnection =>
			{
				var outList = new List<ISquadSummary>();
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "SELECT squad_summary_id, guid, squad_id, description, squad_summary_all_hosts FROM squad_summary WHERE squad_id = $squad_id ORDER BY created_timestamp DESC;";

					command.Parameters.AddWithValue("$squad_id", squadId);

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							try
							{
								var summary = new SquadSummary
								{
									DbID = reader.GetInt32(reader.GetOrdinal("squad_summary_id")),
									Guid = Guid.Parse(reader.GetString(reader.GetOrdinal("guid"))),
									SquadDbID = reader.GetInt32(reader.GetOrdinal("squad_id")),
									Description = reader.GetString(reader.GetOrdinal("description")),
									IsAllTargets = reader.GetInt32(reader.GetOrdinal("squad_summary_all_hosts")) == 1
								};
								outList.Add(summary);
							}
							catch (Exception e)
							{
								_exceptionHandler(e);
							}
						}
					}

                    command.CommandText = "SELECT squad_summary_entry_id, squad_summary_id, squad_id, session_id, host_id FROM squad_summary_entry WHERE squad_id = $squad_id";

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							try
							{
								var entry = new SquadSummaryEntry {
									DbID = reader.GetInt32(reader.GetOrdinal("squad_summary_entry_id")),
									SummaryDbID = reader.GetInt32(reader.GetOrdinal("squad_summary_id")),
									SquadDbID = reader.GetInt32(reader.GetOrdinal("squad_id")),
									SessionID = reader.GetString(reader.GetOrdinal("session_id")),
									HostID = reader.GetInt32(reader.GetOrdinal("host_id"))


								};
								ISquadSummary ss = outList.FirstOrDefault(i => i.DbID == entry.SummaryDbID);
								if (ss != null)
								{
									ss.Entries.Add(entry);
								}
							}
							catch (Exception ex)
							{
								_exceptionHandler(ex);
							}
						}
					}


				}
				return outList;
			});
			return summaries.ToArray();

		}

		public void DeleteSummary(int summaryId)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "DELETE FROM squad_summary_entry WHERE squad_summary_id = $squad_summary_id";
					command.Parameters.AddWithValue("$squad_summary_id", summaryId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();

					command.CommandText = "DELETE FROM squad_summary WHERE squad_summary_id = $squad_summary_id;";
					command.Parameters.AddWithValue("$squad_summary_id", summaryId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();
				}
			});
		}

		public void DeleteSummaryEntries(int summaryId)
		{
			_sqliteStorage.ExecuteWrite((Action<SqliteConnection>)(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = "DELETE FROM squad_summary_entry WHERE squad_summary_entry_id = $squad_summary_entry_id";
					command.Parameters.AddWithValue("$squad_summary_entry_id", summaryId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();
				}
			}));
		}

		public void InsertSummaryEntry(int summaryId, string sessionId, int squadId)
		{
			_sqliteStorage.ExecuteWrite(sqliteConnection =>
			{
				using (var command = sqliteConnection.CreateCommand())
				{
					command.CommandText = StringTable.GetCachedText754();
					command.Parameters.AddWithValue("$squad_summary_id", summaryId);
					command.Parameters.AddWithValue("$session_id", sessionId);
					command.Parameters.AddWithValue("$host_id", squadId);
					command.ExecuteNonQuery();
					command.Parameters.Clear();
				}
			});
		}

		private List<ISquad> GetAllNonParameterizedSquads(SqliteConnection connection)
		{
			var squads = new List<ISquad>();

			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT squad_id, guid, created_timestamp, description FROM squads;";
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						try
						{
							var squad = new Squad
							{
								DbID = reader.GetInt32(reader.GetOrdinal("squad_id")),
								Guid = Guid.Parse(reader.GetString(reader.GetOrdinal("guid"))),
								Description = reader.GetString(reader.GetOrdinal("description")),
								CreatedTimestamp =
									reader.GetInt64(reader.GetOrdinal("created_timestamp"))
										.FromUnixTime()
							};
							squads.Add(squad);
						}
						catch (Exception e)
						{
							_exceptionHandler(e);
						}
					}
				}

			}
			return squads;
		}

	}
}
