/*
 * Stores the start and end of a target UDP port range. Each property carries a Setting attribute
 * with a ushort value and the Mac product OS.
 */
using System.Reflection;
using Seldevel.Settings;

namespace Seldevel.PacketGenerator.Apple
{
  [
    Obfuscation( ApplyToMembers = true )
  ]
  public class UnixUdpPacketGenSettings : SettingsBase, IPacketGeneratorSettings
	{
		private ushort _portStart;
		private ushort _portEnd;

		[Setting((ushort)33434, Common.ProductOS.Mac, true)]
		public ushort TargetPortStart
		{
			get { return _portStart; }
			set { _portStart = value; }
		}
		/// <summary>
		/// The two attribute values, 33434 and 33625, are 191 apart.
		/// </summary>
		[Setting((ushort)33625, Common.ProductOS.Mac, true)]
		public ushort TargetPortEnd
		{
			get { return _portEnd; }
			set { _portEnd = value; }
		}
  }
}
