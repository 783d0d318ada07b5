/*
 * Supplies the StringTable.LookupText650 statement with one Int64 parameter named by
 * DecodedString16.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class SingleIntCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		/// <summary>
		/// Keeps the AddParameter result; reading it before BindParameters has run gives null.
		/// </summary>
		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		protected override void BindParameters()
		{
			FirstParameter = AddParameter(StringTable.DecodedString16(), DbType.Int64);
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText650();
		}
	}
}
