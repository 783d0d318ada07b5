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

		// How the screen pages show a script's exception (the pages get it as exceptionDisplayMode); none set, they show its message.
		public static string ExceptionDisplayMode;
	}
}
