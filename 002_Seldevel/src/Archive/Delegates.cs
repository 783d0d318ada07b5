/*
 * Delegate types for events and notifications: most take a single event-args interface, a few take
 * arrays, and StartedHandler, StoppedHandler, ResetHandler and CompletedHandler take nothing.
 * Every one returns void.
 */
using System;
using Caching;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Archive
{
    /// <summary>
    /// params lets callers pass any number of values after the format string, including none, and
    /// they arrive as one object array.
    /// </summary>
    public delegate void MessageFormatHandler(string format, params object[] args);

    public delegate void CollectorProxyHandler(CollectorProxy proxy);

    public delegate void ErrorHandler(Exception exception);

    /// <summary>
    /// TraceEventHandler and TraceEventNotifier share a signature but are distinct types, so a
    /// variable of one can't be assigned to the other without wrapping; a method group converts to
    /// either.
    /// </summary>
    public delegate void TraceEventHandler(ITraceEventArgs args);

    public delegate void TraceEventNotifier(ITraceEventArgs args);

    /// <summary>
    /// Receives a batch of quality-change events as one array rather than one call per event.
    /// </summary>
    public delegate void QualityChangedHandler(IQualityChangedEvent[] events);

    public delegate void HostNameResolvedHandler(IHostNameResolutionArgs args);

    public delegate void PersistenceModeChangedHandler(Seldevel.Controller.ISessionPersistenceModeChangedEventArgs args);

    public delegate void ProgressChangedHandler(IProgressChangedEventArgs args);

    public delegate void CommentChangedHandler(ICommentChangeArgs args);

    public delegate void CollectorStatusHandler(ICollectorStatusEventArgs args);

    public delegate void FinalHopChangedHandler(IFinalHopOnlyChangedArgs args);

    public delegate void StartedHandler();

    public delegate void StoppedHandler();

    public delegate void ResetHandler();

    public delegate void CompletedHandler();

    public delegate void SentinelConnectionChangedHandler(ISentinelConnectionChangedArgs args);

    public delegate void SentinelOfflineHandler(ISentinelOfflineNotificationArgs args);

    /// <summary>
    /// Pairs a TimedEntry with a bool state.
    /// </summary>
    public delegate void RecordStateHandler(TimedEntry entry, bool state);

    public delegate void HostAlertChangedHandler(IHostHasAlertChangedArgs args);

    public delegate void RouteChangedHandler(IRouteChangeEventArgs args);

    /// <summary>
    /// Like TraceEventHandler but with a name passed in front of the args.
    /// </summary>
    public delegate void NamedTraceHandler(string name, ITraceEventArgs args);

    public delegate void BatchTraceCompleteHandler(IBatchTraceCompleteArgs[] args);

    public delegate void NextTraceStartedHandler(INextTraceStartedEventArgs args);

    /// <summary>
    /// Same signature as CollectorStatusHandler above, yet a separate type with the same conversion
    /// limits as the two trace-event delegates.
    /// </summary>
    public delegate void CollectorStatusListener(ICollectorStatusEventArgs args);

    public delegate void DynamicDnsModeChangedHandler(Seldevel.Controller.ISessionDynamicDnsModeChangedEventArgs args);

    public delegate void SettingsChangedHandler(ISettingsChangedEventArgs args);

    public delegate void ConfigurationChangedHandler(IConfigurationChangedArgs args);

    public delegate void TraceIntervalChangedHandler(ITraceIntervalChangedArgs args);

    public delegate void TargetHostChangedHandler(ITargetHostChangedArgs args);

    public delegate void PersistenceUpdateHandler(ISessionPersistenceUpdateArgs args);

    public delegate void SquadHandler(ISquad squad);

    public delegate void AggregationStateHandler(IAggregationProcessState state);

    public delegate void MagnetoConnectionChangedHandler(IMagnetoConnectionChangedArgs args);

    public delegate void MagnetoSentinelStatusHandler(IMagnetoSentinelOnlineStatusChangedArgs args);

    public delegate void MagnetoClientConnectionHandler(IMagnetoClientConnectionChangedArgs args);
}
