using System;
using Seldevel.PacketGenerator;

namespace E
{
    /// <summary>
    /// The developers' "Read Only" ping type (offered when the debug settings name a source under "ReadOnlyPacketGen"):
    /// traces whose data is read from that source rather than measured, so nothing is sent on the network and every
    /// probe is reported unanswered.
    /// </summary>
    public class ReadOnlyPacketGen : IPacketGenerator
    {
        public event EventHandler<PacketInformation> PacketCompleted;

        public static string GetSourcePath() => global::c.DebugLogging.a()?.Value<string>(App.Platform.StringTable.GetString386());

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (PacketInformation packet in packetRequests)
            {
                packet.SetDidTimeout("Read only: " + GetSourcePath());
                PacketCompleted?.Invoke(this, packet);
            }
        }

        public void Start()
        {
        }

        public void EnsureStarted()
        {
        }

        public void Stop()
        {
        }
    }

    public class ReadOnlyPacketGenSettings : Seldevel.Settings.SettingsBase, IPacketGeneratorSettings
    {
    }
}
