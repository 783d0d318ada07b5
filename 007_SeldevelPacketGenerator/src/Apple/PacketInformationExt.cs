/*
 * Reads the UDP target port range from a packet's generator settings and hands both ends back
 * through ref parameters.
 */
using System.Reflection;

namespace Seldevel.PacketGenerator.Apple
{
  [Obfuscation( ApplyToMembers = true )]
  internal static class PacketInformationExt
  {
		public static void GetUdpPorts( this PacketInformation packetInfo, ref ushort portStart, ref ushort portEnd )
		{
      // GeneratorSettings must be a UnixUdpPacketGenSettings, or the as-cast yields null and this
      // read throws.
      portStart = ( packetInfo.GeneratorSettings as UnixUdpPacketGenSettings ).TargetPortStart;
			portEnd = ( packetInfo.GeneratorSettings as UnixUdpPacketGenSettings ).TargetPortEnd;
		}
	}
}
