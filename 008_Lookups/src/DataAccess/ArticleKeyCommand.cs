/*
 * Defines a single-parameter SQLite command whose SQL text is fetched from StringTable and whose
 * one Int64 parameter is kept in the key field for callers to fill.
 */
using System.Data;
using App.Strings;
using Microsoft.Data.Sqlite;

namespace DataAccess {
  class ArticleKeyCommand : CommandBase {
    private SqliteParameter key;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    protected override string GetCommandText() => StringTable.LookupText621();

    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.LookupText620(), DbType.Int64));
    }
  }
}
