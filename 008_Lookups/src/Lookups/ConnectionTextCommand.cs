/*
 * Supplies the LookupText643 statement with one String parameter and a Connection pass-through,
 * and also reports its statement text from ToString.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class ConnectionTextCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		/// <summary>
		/// Returns the fixed lookup text, not the live command's CommandText, and no parameter
		/// values.
		/// </summary>
		public override string ToString()
		{
			return GetCommandText();
		}

		protected override void BindParameters()
		{
			FirstParameter = AddParameter(StringTable.DecodedString19(), DbType.String);
		}

		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		public SqliteConnection Connection
		{
			get { return Db; }
			set { Db = value; }
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText643();
		}
	}
}
