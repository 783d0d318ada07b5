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

		protected override void B()
		{
			FirstParameter = A(StringTable.LookupText608(), DbType.Int64);
			SecondParameter = A(StringTable.LookupText609(), DbType.Int64);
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

		public SqliteConnection Connection
		{
			get { return aNA; }
			set { aNA = value; }
		}

		protected override string A()
		{
			return StringTable.LookupText642();
		}
	}
}
