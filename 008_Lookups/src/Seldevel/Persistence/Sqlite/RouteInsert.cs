/*
 * Defines a two-parameter SQLite insert built on ScalarCommandBase, with its SQL text taken from
 * StringTable. It does not override ScalarInt, so the id it returns depends on the base
 * implementation.
 */
using System.Data;
using System.Reflection;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;
using System;

namespace Seldevel.Persistence.Sqlite {
  [Obfuscation(ApplyToMembers = false)]
  public class RouteInsert : ScalarCommandBase {
    private SqliteParameter key;
    private SqliteParameter title;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    protected override string GetCommandText() =>
        StringTable.GetCachedText768();

    /// <summary>
    /// Both parameters are Int64. The title name here is also used by SessionLookupCommand, which
    /// binds it as Int32.
    /// </summary>
    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.LookupText636(), DbType.Int64));
      SetTitle(AddParameter(StringTable.DecodedString66(), DbType.Int64));
    }
  }
}
