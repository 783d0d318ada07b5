using System;
using System.Net;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Persistence
{
	/// <summary>
	/// What is known of a stored session without loading it.
	/// </summary>
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISessionSnapshot
	{
		[Member(1)]
		string SessionID { get; set; }
		[Member(2)]
		DateTime StartTime { get; set; }
		[Member(3)]
		DateTime EndTime { get; set; }
		[Member(4)]
		string TargetDescription { get; set; }
		[Member(5)]
		IPAddress TargetIP { get; set; }
		[Member(6)]
		string TargetName { get; set; }
		[Member(7)]
		SessionPersistenceMode PersistenceMode { get; set; }
		[Member(8)]
		int AdHocLoadCycles { get; set; }
		[Member(9)]
		long SampleCount { get; set; }
		[Member(10)]
		string OriginalTarget { get; set; }
		[Member(11)]
		SessionState State { get; set; }
		[Member(12)]
		DynamicDnsMode DynamicDnsMode { get; set; }
		[Member(13)]
		string SentinelID { get; set; }
		[Member(14)]
		long HubSentinelID { get; set; }
		[Member(15)]
		long HubSessionID { get; set; }
		[Member(16)]
		CollectorMode CollectorMode { get; set; }
		[Member(17)]
		string MagnetoID { get; set; }
	}
}
