/*
 * Supplies the StringTable.LookupText635 statement with two Int32 parameters; unlike the Int64
 * pair commands, it has no Connection property.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class PairParameterCommand : CommandBase
	{
		private SqliteParameter firstParameter;

		private SqliteParameter secondParameter;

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

		protected override string GetCommandText()
		{
			return StringTable.LookupText635();
		}

		protected override void BindParameters()
		{
			// The first name comes from DecodedString23 and the second from LookupText636; both
			// properties stay null until this override has run.
			FirstParameter = AddParameter(StringTable.DecodedString23(), DbType.Int32);
			SecondParameter = AddParameter(StringTable.LookupText636(), DbType.Int32);
		}
	}
}
