/*
 * Defines a three-parameter SQLite command whose text comes from StringTable. Key, title and body
 * are created through AddParameter and kept in fields for callers to fill.
 */
using System.Data;
using App.Strings;
using Microsoft.Data.Sqlite;

namespace DataAccess {
  class TopicSaveCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;
    private SqliteParameter body;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    public SqliteParameter GetBody() => body;
    public void SetBody(SqliteParameter value) => body = value;

    protected override string GetCommandText() =>
        StringTable.LookupText622();

    /// <summary>
    /// The title name here matches ArticleSaveCommand, while body takes the name that
    /// ArticleSaveCommand uses for author.
    /// </summary>
    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString23(), DbType.Int32));
      SetTitle(AddParameter(StringTable.LookupText616(), DbType.Int64));
      SetBody(AddParameter(StringTable.LookupText618(), DbType.Int64));
    }
  }
}
