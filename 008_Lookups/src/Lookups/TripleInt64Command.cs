/*
 * Supplies the StringTable.LookupText646 statement with three parameters: the LookupText608 and
 * LookupText609 names as Int64, as in ConnectedPairCommand, plus a String under DecodedString19.
 */
using System.Data;
using App.Strings;
using DataAccess;
using Microsoft.Data.Sqlite;

namespace Lookups
{
	public class TripleInt64Command : CommandBase
	{
		private SqliteParameter firstParameter;

		private SqliteParameter secondParameter;

		private SqliteParameter thirdParameter;

		/// <summary>
		/// Each property is null until BindParameters runs, because only that override stores the
		/// AddParameter results.
		/// </summary>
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

		protected override void BindParameters()
		{
			FirstParameter = AddParameter(StringTable.LookupText608(), DbType.Int64);
			SecondParameter = AddParameter(StringTable.LookupText609(), DbType.Int64);
			// Only this third parameter is String-typed; the first two match the pair commands.
			ThirdParameter = AddParameter(StringTable.DecodedString19(), DbType.String);
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText646();
		}
	}
}
