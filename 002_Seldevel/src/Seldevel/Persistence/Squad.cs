using System;

namespace Seldevel.Persistence
{
    /// <summary>
    /// A squad: a set of sessions with their summaries that run together.
    /// </summary>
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
        public bool Deletable { get; set; } = true;
        public bool HasDefaultDescription { get; set; }
        public bool IsSentinelSquad { get; set; }
    }
}
