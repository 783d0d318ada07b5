/*
 * Supplies the SQL text for a lookup from StringTable and declares two parameter slots. It has no
 * BindParameters override, so key and title stay null until a caller assigns them through the
 * setters.
 */
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups {
  class UserSearchCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    protected override string GetCommandText() =>
        StringTable.LookupText633();
  }
}
