using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class TripleParameterCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		private SqliteParameter secondParameter;

		private SqliteParameter thirdParameter;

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

		protected override string A()
		{
			return StringTable.LookupText637();
		}

		protected override void B()
		{
			FirstParameter = A(StringTable.LookupText638(), DbType.Int32);
			SecondParameter = A(StringTable.LookupText639(), DbType.Int32);
			ThirdParameter = A(StringTable.LookupText640(), DbType.Int32);
		}
	}
}
