// Stand-in for Zeroconf (not served): DNS-SD browsing and resolving over multicast DNS, handed on to the served
// Makaretu.Dns.Multicast package (its MulticastService sends the queries and parses the answers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string Id { get; }
        string IPAddress { get; }
    }

    internal class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }
        public string Id { get; set; }
        public string IPAddress { get; set; }
    }

    public static class ZeroconfResolver
    {
        private static readonly DomainName AllServices = new DomainName("_services._dns-sd._udp.local");

        // The service types that answer a DNS-SD browse ("_http._tcp.local."), each with the addresses of the hosts offering it.
        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<string, string> callback, CancellationToken cancellationToken)
        {
            var services = new List<KeyValuePair<string, string>>();
            await QueryAsync(new[] { AllServices }, scanTime, retries, retryDelayMilliseconds, (message, from) =>
            {
                foreach (var service in message.Answers.OfType<PTRRecord>().Where(record => record.Name == AllServices))
                {
                    string name = service.DomainName + ".";
                    lock (services)
                        services.Add(new KeyValuePair<string, string>(name, from.ToString()));
                    callback?.Invoke(name, from.ToString());
                }
            }, cancellationToken);
            lock (services)
                return services.Distinct().ToLookup(service => service.Key, service => service.Value);
        }

        // The hosts offering any of the service types, each told to callback once, when it first answers.
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<IZeroconfHost> callback, CancellationToken cancellationToken)
        {
            var types = protocols.Select(protocol => new DomainName(protocol.TrimEnd('.'))).ToArray();
            var hosts = new Dictionary<string, IZeroconfHost>();
            await QueryAsync(types, scanTime, retries, retryDelayMilliseconds, (message, from) =>
            {
                var instance = message.Answers.OfType<PTRRecord>().FirstOrDefault(record => types.Contains(record.Name));
                if (instance == null)
                    return;
                var address = message.Answers.Concat(message.AdditionalRecords).OfType<ARecord>().Select(record => record.Address).FirstOrDefault() ?? from;
                var host = new ZeroconfHost { Id = address.ToString(), IPAddress = address.ToString(), DisplayName = instance.DomainName.Labels[0] };
                lock (hosts)
                {
                    if (hosts.ContainsKey(host.Id))
                        return;
                    hosts.Add(host.Id, host);
                }
                callback?.Invoke(host);
            }, cancellationToken);
            lock (hosts)
                return hosts.Values.ToList();
        }

        // Asks for the names' PTR records and listens scanTime for answers; asks again, retryDelayMilliseconds later,
        // up to retries times while nothing has answered.
        private static async Task QueryAsync(DomainName[] names, TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<Message, IPAddress> onAnswer, CancellationToken cancellationToken)
        {
            bool answered = false;
            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, e) =>
                {
                    answered = true;
                    onAnswer(e.Message, e.RemoteEndPoint.Address);
                };
                mdns.Start();
                for (int attempt = 0; attempt <= retries && !answered; attempt++)
                {
                    if (attempt > 0)
                        await Task.Delay(retryDelayMilliseconds, cancellationToken);
                    foreach (var name in names)
                        mdns.SendQuery(name, type: DnsType.PTR);
                    await Task.Delay(scanTime, cancellationToken);
                }
                mdns.Stop();
            }
        }
    }
}
