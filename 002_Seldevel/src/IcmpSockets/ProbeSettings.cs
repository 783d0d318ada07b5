using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IcmpSockets
{
    public class ProbeSettings : SettingsBase, IPacketGeneratorSettings
    {
    }
}
