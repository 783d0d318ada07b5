using Seldevel.PacketGenerator;

namespace IcmpSockets
{
    public class DefaultPacketSettings : IPacketGeneratorSettings
    {
    }
}
