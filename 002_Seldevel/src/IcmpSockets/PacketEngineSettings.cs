/*
 * Declares a settings type for the packet engine that adds no members of its own beyond its base
 * class.
 */
using System.Net.Sockets;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IcmpSockets {
    public class PacketEngineSettings : SettingsBase, IPacketGeneratorSettings {
        public PacketEngineSettings() {
        }
    }
}
