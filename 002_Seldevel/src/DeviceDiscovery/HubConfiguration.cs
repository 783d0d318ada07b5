using System.Collections.Generic;
using System.Reflection;
using Seldevel.PacketGenerator;

namespace DeviceDiscovery
{
	// The packet generators (ping types) the host registered; the first is the one a configuration without a ping type uses.
	[Obfuscation(ApplyToMembers = true)]
	public class HubConfiguration
	{
		public static List<PacketGenInfo> PacketGenInfoList = new List<PacketGenInfo>();
	}
}
