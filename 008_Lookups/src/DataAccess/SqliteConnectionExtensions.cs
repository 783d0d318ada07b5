using Microsoft.Data.Sqlite;

namespace DataAccess
{
	public static class SqliteConnectionExtensions
	{
        private const string SQL_LAST_ROW_ID = "SELECT last_insert_rowid()";

		public static int GetLastInsertId(this SqliteConnection conn)
		{
			using (var command = conn.CreateCommand())
			{
				command.CommandText = SQL_LAST_ROW_ID;
				return System.Convert.ToInt32(command.ExecuteScalar());
			}
		}

		public static long GetLastInsertIdLong(this SqliteConnection conn)
		{
			using (var command = conn.CreateCommand())
			{
				command.CommandText = SQL_LAST_ROW_ID;
				return System.Convert.ToInt64(command.ExecuteScalar());
			}
		}

	}
}
