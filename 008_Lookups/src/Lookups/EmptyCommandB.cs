/*
 * A parameterless command whose whole statement is StringTable.LookupText655.
 */
using App.Strings;
using DataAccess;

namespace Lookups
{
	public class EmptyCommandB : CommandBase
	{
		protected override void BindParameters()
		{
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText655();
		}
	}
}
