using System.Reflection;

namespace Seldevel.Model
{
	/// <summary>
	/// The rating a user gives with web interface feedback; it arrives from the web client as a number.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public enum RatingValue
	{
	}
}
