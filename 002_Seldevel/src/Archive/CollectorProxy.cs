using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Archive
{
    /// <summary>
    /// A client's handle on a collector that the engine service holds: the engine hands a collector out as its
    /// contract ID and members, from which the client builds this proxy (its calls and events go to the service's collector).
    /// </summary>
    [ConstructClass(ConstructType.Client)]
    public class CollectorProxy : Remotable, ICollector
    {
        public string CollectorID { get; set; }
        public string SessionID { get; set; }
        public string OriginalTarget { get; set; }
        public DateTime FirstStartedAt { get; set; }
        public string SentinelID { get; set; }
        public long HubSentinelID { get; set; }
        public bool IsTracingFullRoute { get; set; }
        public bool RequiresResetToStart { get; set; }

        public IHost TargetHost => DoRemoteFunction<IHost>("get_" + nameof(TargetHost));

        public event HostAlertChangedHandler HostHasAlertChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TraceEventHandler TraceHopEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TraceEventNotifier TraceCompleteEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event CollectorStatusListener StatusChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event PersistenceModeChangedHandler PersistenceModeChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event DynamicDnsModeChangedHandler DynamicDnsModeChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event CommentChangedHandler CommentsChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event HostNameResolvedHandler HostNameChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event ConfigurationChangedHandler ConfigurationChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TraceIntervalChangedHandler TraceIntervalChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event FinalHopChangedHandler FinalHopOnlyChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event TargetHostChangedHandler TargetHostChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event StartedHandler CustomColumnChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Action<string> UINotice { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }

        public bool RequiresEntireDataAggregation() => DoRemoteFunction<bool>(nameof(RequiresEntireDataAggregation));
        public Task<SessionPersistenceMode> GetPersistenceModeAsync() => DoRemoteFunctionAsync<SessionPersistenceMode>(nameof(GetPersistenceModeAsync));
        public SessionPersistenceMode GetPersistenceMode() => DoRemoteFunction<SessionPersistenceMode>(nameof(GetPersistenceMode));
        public Task SetPersistenceMode(SessionPersistenceMode newMode) => DoRemoteFunctionAsync(nameof(SetPersistenceMode), newMode);
        public void SetDynamicDnsMode(DynamicDnsMode newMode) => DoRemoteFunction(nameof(SetDynamicDnsMode), newMode);
        public bool IsTracingToFullRoute() => DoRemoteFunction<bool>(nameof(IsTracingToFullRoute));
        public bool HostHasAlert(int hostID) => DoRemoteFunction<bool>(nameof(HostHasAlert), hostID);
        public void SetHostHasAlert(int hostID, bool hasAlert) => DoRemoteFunction(nameof(SetHostHasAlert), hostID, hasAlert);
        public CollectorStatus GetStatus() => DoRemoteFunction<CollectorStatus>(nameof(GetStatus));
        public Task<CollectorStatus> GetStatusAsync() => DoRemoteFunctionAsync<CollectorStatus>(nameof(GetStatusAsync));
        public string GetSentinelName() => DoRemoteFunction<string>(nameof(GetSentinelName));
        public Task<string> GetSentinelNameAsync() => DoRemoteFunctionAsync<string>(nameof(GetSentinelNameAsync));
        public CollectorStatus Close(bool allCollectorsClosing) => DoRemoteFunction<CollectorStatus>(nameof(Close), allCollectorsClosing);
        public CollectorStatus Start() => DoRemoteFunction<CollectorStatus>(nameof(Start));
        public CollectorStatus Pause() => DoRemoteFunction<CollectorStatus>(nameof(Pause));
        public CollectorStatus AdminAppropriation(bool disable) => DoRemoteFunction<CollectorStatus>(nameof(AdminAppropriation), disable);
        public IList<IComment> GetComments() => DoRemoteFunction<IList<IComment>>(nameof(GetComments));
        public IComment UpdateComment(IComment comment, CommentAction action) => DoRemoteFunction<IComment>(nameof(UpdateComment), comment, action);
        public IHost GetTargetHost() => DoRemoteFunction<IHost>(nameof(GetTargetHost));
        public IHost GetHost(int hostID) => DoRemoteFunction<IHost>(nameof(GetHost), hostID);
        public int FindHostByIP(System.Net.IPAddress ip) => DoRemoteFunction<int>(nameof(FindHostByIP), ip);
        public string GetOriginalTargetWithAlias() => DoRemoteFunction<string>(nameof(GetOriginalTargetWithAlias));
        public IHost[] GetHosts(int[] hostIDs) => DoRemoteFunction<IHost[]>(nameof(GetHosts), hostIDs);
        public int[] GetHostIDs() => DoRemoteFunction<int[]>(nameof(GetHostIDs));
        public Task<IList<IHost>> GetRouteHostsAtTime(DateTime time) => DoRemoteFunctionAsync<IList<IHost>>(nameof(GetRouteHostsAtTime), time);
        public string GetConfigurationName() => DoRemoteFunction<string>(nameof(GetConfigurationName));
        public Task<string> GetConfigurationNameAsync() => DoRemoteFunctionAsync<string>(nameof(GetConfigurationNameAsync));
        public void SetConfiguration(string configID) => DoRemoteFunction(nameof(SetConfiguration), configID);
        public void AdjustRoute(bool showFullRoute, IcmpSockets.Comment comment = null) => DoRemoteFunction(nameof(AdjustRoute), showFullRoute, comment);
        public string GetConfigurationID() => DoRemoteFunction<string>(nameof(GetConfigurationID));
        public Task<string> GetConfigurationIDAsync() => DoRemoteFunctionAsync<string>(nameof(GetConfigurationIDAsync));
        public void SetTraceInterval(TimeSpan interval) => DoRemoteFunction(nameof(SetTraceInterval), interval);
        public Task<TimeSpan> GetTraceIntervalAsync() => DoRemoteFunctionAsync<TimeSpan>(nameof(GetTraceIntervalAsync));
        public TimeSpan GetTraceInterval() => DoRemoteFunction<TimeSpan>(nameof(GetTraceInterval));
        public IDateTimeRange GetDataTemporals() => DoRemoteFunction<IDateTimeRange>(nameof(GetDataTemporals));
        public Task<IDateTimeRange> GetDataTemporalsAsync() => DoRemoteFunctionAsync<IDateTimeRange>(nameof(GetDataTemporalsAsync));
        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad) => DoRemoteFunction(nameof(EnsureSampleRangeLoaded), startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
        public bool HasBeenPersisted() => DoRemoteFunction<bool>(nameof(HasBeenPersisted));
        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs) => DoRemoteFunction<IRouteHostStats>(nameof(GetTraceStatsByHostIDs), hostIDs, startDatime, endDatime, StatDefIDs);
        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs) => DoRemoteFunction<IRouteHostStats>(nameof(GetTraceStats), startDatime, endDatime, StatDefIDs);
        public void PersistEntities(string progressLoaderID) => DoRemoteFunction(nameof(PersistEntities), progressLoaderID);
        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter, bool allowLowResolution = false) => DoRemoteFunction<IDataPointBuckets>(nameof(GetDataPointBuckets), hostID, startTime, endTime, ticksPerPoint, includeJitter, allowLowResolution);
        public IDataPointBuckets GetDataPointBucketsAtSize(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter) => DoRemoteFunction<IDataPointBuckets>(nameof(GetDataPointBucketsAtSize), hostID, startTime, endTime, ticksPerPoint, includeJitter);
        public IComment GetComment(DateTime date, double maxDiffMinutes) => DoRemoteFunction<IComment>(nameof(GetComment), date, maxDiffMinutes);
        public IHostEvents GetHostEvents(int hostID) => DoRemoteFunction<IHostEvents>(nameof(GetHostEvents), hostID);
        public void ReResolveDnsName(int hostID) => DoRemoteFunction(nameof(ReResolveDnsName), hostID);
        public void RenameHost(int hostID, string newName) => DoRemoteFunction(nameof(RenameHost), hostID, newName);
        public void SetCustomValue(int hostID, string key, string val) => DoRemoteFunction(nameof(SetCustomValue), hostID, key, val);
        public string GetCustomValue(int hostID, string key) => DoRemoteFunction<string>(nameof(GetCustomValue), hostID, key);
        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd) => DoRemoteFunction<string>(nameof(GetCsvString), wideFormat, dateFormat, focusDateStart, focusDateEnd);
        public void ProcessSampleSetAggregation(ProgressInfo progressInfo = null) => DoRemoteFunction(nameof(ProcessSampleSetAggregation), progressInfo);
        public bool IsUsingCustomColumnValues() => DoRemoteFunction<bool>(nameof(IsUsingCustomColumnValues));
        public IList<IQualityEventPS> FindBelowQualityEvents(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float belowThreshold) => DoRemoteFunction<IList<IQualityEventPS>>(nameof(FindBelowQualityEvents), hostId, startTime, endTime, qualityPS, belowThreshold);
        public IQualityEventPS FindBestQualityEvent(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS) => DoRemoteFunction<IQualityEventPS>(nameof(FindBestQualityEvent), hostId, startTime, endTime, qualityPS);
        public IQualityEventPS FindWorstQualityEvent(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float bestQualityScore) => DoRemoteFunction<IQualityEventPS>(nameof(FindWorstQualityEvent), hostId, startTime, endTime, qualityPS, bestQualityScore);
        public IList<IQualityTransitionPS> FindQualityTransitions(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS) => DoRemoteFunction<IList<IQualityTransitionPS>>(nameof(FindQualityTransitions), hostId, startTime, endTime, qualityPS);
        public string GetTextHistoryData(DateTime start, DateTime end, int[] previousRouteHosts) => DoRemoteFunction<string>(nameof(GetTextHistoryData), start, end, previousRouteHosts);
        public string GetHtmlHistoryData(DateTime start, DateTime end, int[] previousRouteHosts) => DoRemoteFunction<string>(nameof(GetHtmlHistoryData), start, end, previousRouteHosts);
    }
}
