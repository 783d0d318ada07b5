using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Remoting;

namespace Seldevel.PacketGenerator
{
    // The machine's network interfaces a configuration can send its probes from.
    [Obfuscation(ApplyToMembers = true)]
    public static class NetworkHub
    {
        public static List<INetworkInterfaceData> FindLocalInterfaces(Action<Exception> onError)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(i => i.OperationalStatus == OperationalStatus.Up)
                    .Select(i => (INetworkInterfaceData)new NetworkInterfaceData { ID = i.Id, DisplayName = i.Name })
                    .ToList();
            }
            catch (Exception ex)
            {
                onError(ex);
                return new List<INetworkInterfaceData>();
            }
        }
    }

    // An interface probes can go out on; one with no ID is the system's choice.
    [ConstructClass(ConstructType.CodeVariable)]
    [Obfuscation(ApplyToMembers = true)]
    public class NetworkInterfaceData : INetworkInterfaceData
    {
        public string ID { get; set; }

        public string DisplayName { get; set; }
    }
}
