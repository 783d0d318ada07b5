/*
 * A parameterless command whose whole statement is StringTable.LookupText654.
 */
using App.Strings;
using DataAccess;

namespace Lookups
{
	public class EmptyCommandA : CommandBase
	{
		protected override void BindParameters()
		{
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText654();
		}
	}
}
