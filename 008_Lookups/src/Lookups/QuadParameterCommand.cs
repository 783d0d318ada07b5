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

		public SqliteConnection Connection
		{
			get { return aNA; }
			set { aNA = value; }
		}

		protected override string A()
		{
			return StringTable.LookupText641();
		}

		protected override void B()
		{
			FirstParameter = A(StringTable.LookupText576(), DbType.Int64);
			SecondParameter = A(StringTable.LookupText577(), DbType.Int64);
			ThirdParameter = A(StringTable.LookupText421(), DbType.Int32);
			FourthParameter = A(StringTable.DecodedString16(), DbType.Int64);
		}
	}
}
