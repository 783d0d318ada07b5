/*
 * Defines a two-parameter SQLite lookup whose text comes from StringTable. Key and title are both
 * Int64 and are stored in fields for callers to set.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups {
  public class UserLookupCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    protected override string GetCommandText() =>
        StringTable.LookupText630();

    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString155(), DbType.Int64));
      SetTitle(AddParameter(StringTable.LookupText631(), DbType.Int64));
    }
  }
}
