/*
 * A parameterless command for LookupText661 that can splice caller text into its statement.
 */
using System.Data.Common;
using App.Strings;
using DataAccess;

namespace Lookups
{
	public class TextCommandB : CommandBase
	{
		/// <summary>
		/// CommandText is assigned, not appended to, so only the latest call's text remains.
		/// </summary>
		public void SetCommandText(string text)
		{
			DbCommand.CommandText = GetCommandText() + StringTable.DecodedString56() + text + StringTable.DecodedString84();
		}

		protected override void BindParameters()
		{
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText661();
		}
	}
}
