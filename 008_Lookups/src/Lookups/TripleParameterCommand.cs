/*
 * Supplies the StringTable.LookupText637 statement with three Int32 parameters, named from
 * LookupText638, LookupText639 and LookupText640, and has no Connection property.
 */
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

		protected override string GetCommandText()
		{
			return StringTable.LookupText637();
		}

		protected override void BindParameters()
		{
			// These names are used by no other command here, and all three are typed Int32 rather
			// than Int64.
			FirstParameter = AddParameter(StringTable.LookupText638(), DbType.Int32);
			SecondParameter = AddParameter(StringTable.LookupText639(), DbType.Int32);
			ThirdParameter = AddParameter(StringTable.LookupText640(), DbType.Int32);
		}
	}
}
