using System;

namespace Seldevel.Persistence
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[Remoting.ConstructClass(Remoting.ConstructType.SingleInitInstance)]
	public class Squad : ISquad
	{
		public int DbID { get; set; }
		public Guid Guid { get; set; }
		public DateTime CreatedTimestamp { get; set; }
		public string Description { get; set; }
		public bool IsCurrentlyRunning { get; set; }
		public bool IsNewlyCreated { get; set; }
		public bool Deletable => !IsCurrentlyRunning;
		public bool HasDefaultDescription => string.IsNullOrEmpty(Description);
		public bool IsSentinelSquad { get; set; }
	}
}
