/*
 * Inserts one record with a 32-bit version, a 64-bit timestamp and a binary payload, and returns
 * the new row's id through the inherited ScalarInt or ScalarLong.
 */
using System;
using System.Reflection;
using Microsoft.Data.Sqlite;
using App.Strings;

namespace Seldevel.Persistence.Sqlite
{
	[System.Reflection.Obfuscation(ApplyToMembers=false)]
	public class SampleSetInsert: DataAccess.ScalarCommandBase
	{
	    SqliteParameter _version;
	    SqliteParameter _timestamp;
	    SqliteParameter _payload;

	    public SqliteParameter VersionParameter { get { return _version; } set { _version = value; } }
	    public SqliteParameter TimestampParameter { get { return _timestamp; } set { _timestamp = value; } }
	    public SqliteParameter PayloadParameter { get { return _payload; } set { _payload = value; } }


	    protected override string GetCommandText() { return StringTable.GetCachedText762(); }

	    /// <summary>
	    /// These parameter name entries are shared with SampleSetWithIdInsert, so changing them
	    /// affects both commands.
	    /// </summary>
	    protected override void BindParameters()
	    {
	        VersionParameter = AddParameter(StringTable.LookupText638(), System.Data.DbType.Int32);
	        TimestampParameter = AddParameter(StringTable.GetCachedText763(), System.Data.DbType.Int64);
	        PayloadParameter = AddParameter(StringTable.GetCachedText764(), System.Data.DbType.Binary);
	    }

	}
}
