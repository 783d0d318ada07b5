/*
 * Three modes: zero for Normal, negatives for NextVersion and Never.
 */
namespace PingPlotter.Mac
{
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
	public enum NotifyVersionMethod
	{
		Normal = 0,
		NextVersion = -1,
		Never = -2
	}
}
