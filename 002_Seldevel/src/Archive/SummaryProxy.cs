using System.Collections.Generic;
using System.Threading.Tasks;
using ErrorReporting;
using Remoting;
using Seldevel.Model;

namespace Archive
{
    /// <summary>
    /// A client's handle on a summary that the engine service holds, built from the summary's contract ID and members as
    /// the engine hands it out. Its hosts, name and configuration change on the service, so once connected the proxy reads them there.
    /// </summary>
    [ConstructClass(ConstructType.Client)]
    public class SummaryProxy : Remotable, ISummary
    {
        private List<ISummaryItem> hosts;
        private string name;
        private string configurationID;

        public List<ISummaryItem> Hosts { get => Transport == null ? hosts : DoRemoteFunction<List<ISummaryItem>>("get_" + nameof(Hosts)); set => hosts = value; }
        public bool IsAllTargets { get; set; }
        public string UniqueID { get; set; }
        public string Name { get => Transport == null ? name : DoRemoteFunction<string>("get_" + nameof(Name)); set => name = value; }
        public int DbID { get; set; }
        public string ConfigurationID { get => Transport == null ? configurationID : DoRemoteFunction<string>("get_" + nameof(ConfigurationID)); set => configurationID = value; }

        public event NamedTraceHandler TraceHopEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event HostNameResolvedHandler HostNameResolved { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TargetHostChangedHandler TargetHostChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event SummaryChangedHandler SummaryChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event KeyValueHandler SummaryRenamed { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event ConfigurationChangedHandler CollectorConfigurationChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event CollectorStatusHandler CollectorStatusChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TraceIntervalChangedHandler CollectorTraceIntervalChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }

        public void SetConfigID(string configID) => DoRemoteFunction(nameof(SetConfigID), configID);
        public Task SetConfigIDAsync(string configID) => DoRemoteFunctionAsync(nameof(SetConfigIDAsync), configID);
        public void AddHost(string collectorID, int hostID) => DoRemoteFunction(nameof(AddHost), collectorID, hostID);
        public void RemoveHost(string collectorID, int hostID) => DoRemoteFunction(nameof(RemoveHost), collectorID, hostID);
        public void RemoveAllHostsFromSession(string sessionID) => DoRemoteFunction(nameof(RemoveAllHostsFromSession), sessionID);
        // protobuf-net sets Name through SetName while it builds the proxy, before it is connected.
        public void SetName(string NewName)
        {
            if (Transport == null)
                name = NewName;
            else
                DoRemoteFunction(nameof(SetName), NewName);
        }

        public bool AnyRequireEntireDataAggregation() => DoRemoteFunction<bool>(nameof(AnyRequireEntireDataAggregation));
    }
}
