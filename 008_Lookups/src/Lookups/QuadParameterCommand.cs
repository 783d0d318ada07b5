/*
 * Supplies the StringTable.LookupText641 statement with four parameters, the most of any command
 * in this set. It also has a Connection property that passes straight through to the base Db.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class QuadParameterCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		private SqliteParameter secondParameter;

		private SqliteParameter thirdParameter;

		private SqliteParameter fourthParameter;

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

		public SqliteParameter ThirdParameter
		{
			get { return thirdParameter; }
			set { thirdParameter = value; }
		}

		public SqliteParameter FourthParameter
		{
			get { return fourthParameter; }
			set { fourthParameter = value; }
		}

		/// <summary>
		/// Setting this changes the connection that the base class holds, since no separate field
		/// is kept here.
		/// </summary>
		public SqliteConnection Connection
		{
			get { return Db; }
			set { Db = value; }
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText641();
		}

		protected override void BindParameters()
		{
			// Three of the parameters are Int64 and the third alone is Int32. The fourth reuses
			// the DecodedString16 name that the single-Int64 commands bind.
			FirstParameter = AddParameter(StringTable.LookupText576(), DbType.Int64);
			SecondParameter = AddParameter(StringTable.LookupText577(), DbType.Int64);
			ThirdParameter = AddParameter(StringTable.LookupText421(), DbType.Int32);
			FourthParameter = AddParameter(StringTable.DecodedString16(), DbType.Int64);
		}
	}
}
