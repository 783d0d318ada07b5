/*
 * Defines two commands that differ only in the string-table entry they return as command text.
 * Their empty BindParameters overrides add no parameters.
 */
namespace Lookups
{
    using System;

    using DataAccess;

    using App.Strings;

    public class TextQueryFirst : CommandBase
    {
        protected override void BindParameters()
        {
        }

        protected override String GetCommandText() => StringTable.LookupText671();
    }

    public class TextQuerySecond : CommandBase
    {
        protected override void BindParameters()
        {
        }

        protected override String GetCommandText() => StringTable.LookupText672();
    }
}
