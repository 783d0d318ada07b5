using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using aka;
using Newtonsoft.Json;
using Seldevel.Controller;

namespace AlertClient
{
    public partial class CloudConnectHost
    {
        /// <summary>
        /// Runs a Sidekick lookup (the command: the lookup's name, "-", a token) and answers with SidekickCommandCompletedEvent,
        /// its result as JSON: the first or second DNS server (name and address), the addresses to leave out (this
        /// machine's own), or the devices of the local network.
        /// </summary>
        public async Task SendSidekickCommand(string command)
        {
            string name = command.Split(new[] { Messages2.Bh() }, 2, StringSplitOptions.None)[0];
            object result;
            if (name == Messages2.Cg() || name == Messages2.CH())
            {
                IPAddress[] servers = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(i => i.GetIPProperties().DnsAddresses).Where(a => a.AddressFamily == AddressFamily.InterNetwork).Distinct().ToArray();
                int index = name == Messages2.Cg() ? 0 : 1;
                result = new KeyValuePair<string, string>(name, index < servers.Length ? servers[index].ToString() : null);
            }
            else if (name == Messages2.Ht())
            {
                result = NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToList();
            }
            else
            {
                result = await clientFactory().DiscoverAsync(name);
            }
            sessionClosedHandlers?.Invoke(new SidekickCommandCompletedArgs { Command = command, ResultJSON = JsonConvert.SerializeObject(result) });
        }
    }
}
