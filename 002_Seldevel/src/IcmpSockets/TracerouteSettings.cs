using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IcmpSockets
{
    public class TracerouteSettings : SettingsBase, IPacketGeneratorSettings
    {
        public TracerouteSettings()
        {
        }
    }
}
