/*
 * Defines a SQLite insert that also reports an integer id. Its five parameters are bound like
 * those of the other commands, and the SQL text comes from StringTable. ScalarInt runs the insert
 * first. When rows were written, it returns the connection's last insert id. When no row was
 * written, it runs a second query keyed on the author parameter's value to fetch the id instead.
 */
using System.Data;
using System.Reflection;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Seldevel.Persistence.Sqlite {
  [Obfuscation(ApplyToMembers = false)]
  public class HostInsert : ScalarCommandBase {
    private SqliteParameter key;
    private SqliteParameter title;
    private SqliteParameter body;
    private SqliteParameter author;
    private SqliteParameter date;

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

    protected override string GetCommandText() =>
        StringTable.GetCachedText766();

    protected override void BindParameters() {
      SetKey(AddParameter(StringTable.LookupText626(), DbType.String));
      SetTitle(AddParameter(StringTable.LookupText627(), DbType.String));
      SetBody(AddParameter(StringTable.LookupText628(), DbType.String));
      SetAuthor(AddParameter(StringTable.DecodedString28(), DbType.Int32));
      SetDate(AddParameter(StringTable.LookupText618(), DbType.Int64));
    }

    /// <summary>
    /// For example, if the insert reports 1 affected row, the method returns GetLastInsertId(Db).
    /// If it reports 0, the fallback query below runs.
    /// </summary>
    public override int ScalarInt() {
      var affected = ExecuteNonQuery();
      if (affected < 1) {
        // The fallback reuses the name bound to author in BindParameters, so it looks up by
        // whatever value the caller put into that parameter.
        var command = Db.CreateCommand();
        command.CommandText = StringTable.GetCachedText767();
        command.Parameters.AddWithValue(StringTable.DecodedString28(), GetAuthor().Value);
        // If the query returns no row, ExecuteScalar gives null and Convert.ToInt32 turns that
        // into 0.
        return System.Convert.ToInt32(command.ExecuteScalar());
      }

      return SqliteConnectionExtensions.GetLastInsertId(Db);
    }
  }
}
