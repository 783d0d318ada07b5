/*
 * Adds insert helpers to commands. Each runs the statement and throws, with the type name and
 * affected count, if fewer than one row changed; otherwise it returns the connection's last
 * inserted row id as an int or a long.
 */
using Microsoft.Data.Sqlite;
using App.Strings;

namespace DataAccess
{
	public abstract class ScalarCommandBase: CommandBase
	{
	    public virtual int ScalarInt()
	    {
	        var r = ExecuteNonQuery();

	        if (r < 1)
	            throw new System.Exception(string.Format(StringTable.LookupText591(), GetType().Name, r));

	        return SqliteConnectionExtensions.GetLastInsertId(Db);
	    }

	    public long ScalarLong()
	    {
	        var r = ExecuteNonQuery();

	        if (r < 1)
	            throw new System.Exception(string.Format(StringTable.LookupText591(), GetType().Name, r));

	        return SqliteConnectionExtensions.GetLastInsertIdLong(Db);
	    }
	}
}
