/*
 * Defines a two-parameter SQLite lookup whose text comes from StringTable. Both parameters are
 * Int32, and the title name is shared with RouteInsert, which binds it as Int64.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups {
  public class SessionLookupCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    protected override string GetCommandText() => StringTable.LookupText634();

    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString23(), DbType.Int32));
      SetTitle(AddParameter(StringTable.DecodedString66(), DbType.Int32));
    }
  }
}
