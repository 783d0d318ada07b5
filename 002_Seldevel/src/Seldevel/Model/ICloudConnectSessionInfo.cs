/*
 * Describes one Cloud Connect session in the remoted form: its original target, when its last
 * sample set was collected and persisted, its ids and its collector status. The Member attributes
 * number these properties 1 to 7.
 */
using System;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
{

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ICloudConnectSessionInfo
	{
		[Member(1)]
		string OriginalTarget { get; set; }
		[Member(2)]
		DateTime LastSampleSetPersistedDateTime { get; set; }
		[Member(3)]
		DateTime LastSampleSetCollectedDateTime { get; set; }

		[Member(4)]
		string SessionUniqueID { get; set; }
		[Member(5)]
		long HubSessionID { get; set; }
		[Member(6)]
		long LastSampleSetDbId { get; set; }
		[Member(7)]
        CollectorMode Status { get; set; }
	}
}
