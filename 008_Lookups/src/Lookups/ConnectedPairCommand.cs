/*
 * Supplies the StringTable.LookupText642 statement with two Int64 parameters, and exposes the base
 * connection through Connection.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class ConnectedPairCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		private SqliteParameter secondParameter;

		protected override void BindParameters()
		{
			// Each AddParameter result is stored, so both parameter properties stay null until
			// this override has run.
			FirstParameter = AddParameter(StringTable.LookupText608(), DbType.Int64);
			SecondParameter = AddParameter(StringTable.LookupText609(), DbType.Int64);
		}

		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		public SqliteParameter SecondParameter
		{
			get { return secondParameter; }
			set { secondParameter = value; }
		}

		/// <summary>
		/// Reads and writes the base Db directly and keeps no connection of its own.
		/// </summary>
		public SqliteConnection Connection
		{
			get { return Db; }
			set { Db = value; }
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText642();
		}
	}
}
