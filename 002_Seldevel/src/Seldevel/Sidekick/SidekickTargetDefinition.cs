using System.Reflection;

namespace Seldevel.Sidekick
{
	/// <summary>
	/// A target Sidekick traces: what to trace (a host, or the name of a lookup that finds one) and its label, and once
	/// traced its session and its id in the web interface (session id, "-", host id).
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class SidekickTargetDefinition
	{
		public string OriginalTarget { get; set; }
		public string Label { get; set; }
		public string Description { get; set; }
		public string SessionID { get; set; }
		public string WebTargetID { get; set; }
	}
}
