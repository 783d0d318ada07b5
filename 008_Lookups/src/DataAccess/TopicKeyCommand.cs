/*
 * Defines a three-parameter SQLite command whose text comes from StringTable. BindParameters
 * stores the key, title and url parameters in fields, and callers fill them through the getters.
 */
using System.Data;
using App.Strings;
using Microsoft.Data.Sqlite;

namespace DataAccess {
  class TopicKeyCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;
    private SqliteParameter url;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    public SqliteParameter GetUrl() => url;
    public void SetUrl(SqliteParameter value) => url = value;

    protected override string GetCommandText() =>
        StringTable.LookupText623();

    /// <summary>
    /// The title and url names are not used by any other command in this set, but key uses the same
    /// name as most of the save commands.
    /// </summary>
    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString23(), DbType.Int32));
      SetTitle(AddParameter(StringTable.LookupText576(), DbType.Int64));
      SetUrl(AddParameter(StringTable.LookupText577(), DbType.Int64));
    }
  }
}
