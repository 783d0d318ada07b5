/*
 * Defines a two-parameter SQLite command whose text comes from StringTable. Its key and title
 * parameters are both Int64 and are stored in fields so callers can set their values.
 */
using System.Data;
using App.Strings;
using Microsoft.Data.Sqlite;

namespace DataAccess {
  public class PostKeyCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    protected override string GetCommandText() =>
        StringTable.LookupText629();

    /// <summary>
    /// The name given to key is shared with UserCountCommand and UserLookupCommand, so all three
    /// bind the same placeholder.
    /// </summary>
    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString155(), DbType.Int64));
      SetTitle(AddParameter(StringTable.DecodedString166(), DbType.Int64));
    }
  }
}
