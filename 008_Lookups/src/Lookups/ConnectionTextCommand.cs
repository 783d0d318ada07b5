using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class ConnectionTextCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		public override string ToString()
		{
			return A();
		}

		protected override void B()
		{
			FirstParameter = A(StringTable.DecodedString19(), DbType.String);
		}

		public SqliteParameter FirstParameter
		{
			get { return firstParameter; }
			set { firstParameter = value; }
		}

		public SqliteConnection Connection
		{
			get { return aNA; }
			set { aNA = value; }
		}

		protected override string A()
		{
			return StringTable.LookupText643();
		}
	}
}
