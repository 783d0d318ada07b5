/*
 * Supplies a command's text and two typed parameters, an Int64 and a String, each built through
 * the inherited AddParameter. The properties keep those parameter objects so callers can set their
 * values.
 */
namespace Lookups
{
    using System;
    using System.Data;

    using DataAccess;

    using Microsoft.Data.Sqlite;

    using App.Strings;

    public class ParameterizedQuery : CommandBase
    {
        public SqliteParameter PrimaryParameter
        {
            get;

            set;
        }

        public SqliteParameter SecondaryParameter
        {
            get;

            set;
        }

        protected override String GetCommandText() => StringTable.LookupText668();

        protected override void BindParameters()
        {
            // Both properties stay null until BindParameters runs.
            PrimaryParameter = AddParameter(StringTable.LookupText669(), DbType.Int64);

            SecondaryParameter = AddParameter(StringTable.LookupText670(), DbType.String);
        }
    }
}
