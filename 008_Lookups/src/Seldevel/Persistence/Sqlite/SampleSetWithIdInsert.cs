/*
 * Inserts a record like SampleSetInsert but also binds an explicit 64-bit id ahead of the version,
 * timestamp and payload parameters, reusing the same name entries for those three.
 */
using System;
using System.Reflection;
using Microsoft.Data.Sqlite;
using App.Strings;

namespace Seldevel.Persistence.Sqlite
{
	[System.Reflection.Obfuscation(ApplyToMembers=false)]
	public class SampleSetWithIdInsert: DataAccess.ScalarCommandBase
	{
	    SqliteParameter _id;
	    SqliteParameter _version;
	    SqliteParameter _timestamp;
	    SqliteParameter _payload;

	    public SqliteParameter IdParameter { get { return _id; } set { _id = value; } }
	    public SqliteParameter VersionParameter { get { return _version; } set { _version = value; } }
	    public SqliteParameter TimestampParameter { get { return _timestamp; } set { _timestamp = value; } }
	    public SqliteParameter PayloadParameter { get { return _payload; } set { _payload = value; } }


	    protected override string GetCommandText() { return StringTable.GetCachedText765(); }

	    protected override void BindParameters()
	    {
	        IdParameter = AddParameter(StringTable.DecodedString354(), System.Data.DbType.Int64);
	        VersionParameter = AddParameter(StringTable.LookupText638(), System.Data.DbType.Int32);
	        TimestampParameter = AddParameter(StringTable.GetCachedText763(), System.Data.DbType.Int64);
	        PayloadParameter = AddParameter(StringTable.GetCachedText764(), System.Data.DbType.Binary);
	    }

	    /// <summary>
	    /// Follows the same steps as the inherited version. For example, if ExecuteNonQuery reports
	    /// 0 rows, then 0 &lt; 1 and the exception message carries SampleSetWithIdInsert and 0;
	    /// with 1 row it returns the connection's last insert id. ScalarLong is not overridden and
	    /// uses the base implementation.
	    /// </summary>
	    public override int ScalarInt()
	    {
	        var i = ExecuteNonQuery();
	        if (i < 1)
	            throw new Exception(string.Format(StringTable.LookupText591(), GetType().Name, i));

	        return DataAccess.SqliteConnectionExtensions.GetLastInsertId(Db);
	    }

	}
}
