/*
 * Defines a six-parameter SQLite command whose SQL text comes from StringTable. Each parameter
 * that AddParameter creates is stored in a field and exposed through the getters, so callers can
 * assign values by role rather than by position.
 */
using System.Data;
using App.Strings;
using Microsoft.Data.Sqlite;

namespace DataAccess {
  public class PostSaveCommand : CommandBase {
    private SqliteParameter key;
    private SqliteParameter title;
    private SqliteParameter body;
    private SqliteParameter author;
    private SqliteParameter date;
    private SqliteParameter status;

    public SqliteParameter GetKey() => key;
    public void SetKey(SqliteParameter value) => key = value;

    public SqliteParameter GetTitle() => title;
    public void SetTitle(SqliteParameter value) => title = value;

    public SqliteParameter GetBody() => body;
    public void SetBody(SqliteParameter value) => body = value;

    public SqliteParameter GetAuthor() => author;
    public void SetAuthor(SqliteParameter value) => author = value;

    public SqliteParameter GetDate() => date;
    public void SetDate(SqliteParameter value) => date = value;

    public SqliteParameter GetStatus() => status;
    public void SetStatus(SqliteParameter value) => status = value;

    protected override string GetCommandText() =>
        StringTable.LookupText625();

    /// <summary>
    /// Title, body and author are bound as strings, while key and date are Int32. HostInsert binds
    /// the same title, body and author names with the same string type, so values built for one can
    /// be assigned in the same way to the other.
    /// </summary>
    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.DecodedString23(), DbType.Int32));
      SetTitle(AddParameter(StringTable.LookupText626(), DbType.String));
      SetBody(AddParameter(StringTable.LookupText627(), DbType.String));
      SetAuthor(AddParameter(StringTable.LookupText628(), DbType.String));
      SetDate(AddParameter(StringTable.DecodedString28(), DbType.Int32));
      SetStatus(AddParameter(StringTable.LookupText618(), DbType.Int64));
    }
  }
}
