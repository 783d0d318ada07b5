using System.Data.Common;
using App.Strings;
using DataAccess;

namespace Lookups
{
	public class TextCommandE : CommandBase
	{
		public void SetCommandText(string text)
		{
			((DbCommand)amZ).CommandText = A() + StringTable.DecodedString56() + text + StringTable.DecodedString84();
		}

		protected override void B()
		{
		}

		protected override string A()
		{
			return StringTable.LookupText664();
		}
	}
}
