/*
 * Defines a one-parameter SQLite command whose text comes from StringTable, with a single Int64
 * parameter kept in key.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups {
  public class UserCountCommand : CommandBase {
    private SqliteParameter key;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    protected override string GetCommandText() =>
      StringTable.LookupText632();

    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString155(), DbType.Int64));
    }
  }
}
