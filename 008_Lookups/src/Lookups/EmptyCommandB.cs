using App.Strings;
using DataAccess;

namespace Lookups
{
	public class EmptyCommandB : CommandBase
	{
		protected override void B()
		{
		}

		protected override string A()
		{
			return StringTable.LookupText655();
		}
	}
}
