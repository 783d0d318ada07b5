/*
 * Supplies the StringTable.LookupText658 statement with one String parameter named by
 * LookupText657.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class SingleStringLookupCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		/// <summary>
		/// Holds the object AddParameter returned; it is null until BindParameters has run.
		/// </summary>
		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		protected override void BindParameters()
		{
			FirstParameter = AddParameter(StringTable.LookupText657(), DbType.String);
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText658();
		}
	}
}
