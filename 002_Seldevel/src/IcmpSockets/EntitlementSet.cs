using System;
using System.Collections.Generic;
using DeviceDiscovery;

namespace IcmpSockets
{
	// What the licence service was given besides its licence: stored entitlement payloads and entitlement periods.
	public class EntitlementSet
	{
		readonly List<IPayload> payloads = new List<IPayload> ();
		readonly List<DateTime[]> periods = new List<DateTime[]> ();

		public void A (IPayload payload)
		{
			payloads.Add (payload);
		}

		public void A (DateTime start, DateTime end, DateTime graceEnd)
		{
			periods.Add (new[] { start, end, graceEnd });
		}
	}
}
