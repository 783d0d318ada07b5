/*
 * A parameterless command for StringTable.LookupText644 that also publishes seven integer
 * constants, 0 through 6.
 */
using App.Strings;
using DataAccess;

namespace Lookups
{
	public class StatusCodeCommand : CommandBase
	{
		/// <summary>
		/// These are const, so callers compile the values in and must be rebuilt if one changes.
		/// </summary>
		public const int Code0 = 0;

		public const int Code1 = 1;

		public const int Code2 = 2;

		public const int Code3 = 3;

		public const int Code4 = 4;

		public const int Code5 = 5;

		public const int Code6 = 6;

		protected override void BindParameters()
		{
		}

		protected override string GetCommandText()
		{
			return StringTable.LookupText644();
		}
	}
}
