using System.Reflection;

namespace Seldevel.Persistence
{
	/// <summary>
	/// The outcome of importing a session file.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class SessionQuery
	{
	}
}
