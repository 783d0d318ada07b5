using System;
using System.Net;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace DataAccess
{
	/// <summary>
	/// A stored session as the index lists it.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[Remoting.ConstructClass(Remoting.ConstructType.SingleInitInstance)]
	public class SessionSnapshot : ISessionSnapshot
	{
		public string SessionID { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public string TargetDescription { get; set; }
		public IPAddress TargetIP { get; set; }
		public string TargetName { get; set; }
		public SessionPersistenceMode PersistenceMode { get; set; }
		public int AdHocLoadCycles { get; set; }
		public long SampleCount { get; set; }
		public string OriginalTarget { get; set; }
		public SessionState State { get; set; }
		public DynamicDnsMode DynamicDnsMode { get; set; }
		public string SentinelID { get; set; }
		public long HubSentinelID { get; set; }
		public long HubSessionID { get; set; }
		public CollectorMode CollectorMode { get; set; }
		public string MagnetoID { get; set; }
	}
}
