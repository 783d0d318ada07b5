using App.Strings;
using DataAccess;

namespace Lookups
{
	public class EmptyCommandA : CommandBase
	{
		protected override void B()
		{
		}

		protected override string A()
		{
			return StringTable.LookupText654();
		}
	}
}
