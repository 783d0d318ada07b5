/*
 * Declares the callback signatures, one enum and one interface that connect alerting, Cloud
 * Connect, Sentinel and MagHub session code. Most delegates return void and take a single args
 * interface, so whoever raises an event passes one object to each subscriber. The factory
 * delegates are different: they return an ICollectorSession or a CallSession built from the values
 * passed to them. CallSession has two factory shapes, one taking every addressing and persistence
 * value separately and one taking only a session id and an ISessionSyncState.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AlertClient;
using App.Metrics;
using Archive;
using MagHubShared.SessionSyncState;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace Annotations
{
    public delegate void SentinelClientChangedHandler(ISentinelClientConnectionChangedArgs args);

    /// <summary>
    /// This delegate has the same signature as CloudConnectConfigUpdateHandler. Because they are
    /// distinct delegate types, an instance of one cannot be assigned to the other without wrapping
    /// it.
    /// </summary>
    public delegate void CloudConnectConfigChangeHandler(ICloudConnectConfigChangedArgs args);

    public delegate void CloudConnectStatusHandler(ICloudConnectStatusChangedArgs args);

    public delegate void SessionRefusedHandler(ISessionRefusedArgs args);

    public delegate void CloudConnectMessageHandler(ICloudConnectMessageArgs args);

    /// <summary>
    /// Subscribers receive an ICloudConnectDeactivatedArgs, so the parameter type, not the delegate
    /// name, tells which event this carries.
    /// </summary>
    public delegate void TraceDataHandler(ICloudConnectDeactivatedArgs data);

    public delegate void SidekickCommandHandler(ISidekickCommandCompletedArgs args);

    public delegate void ExceptionBundleHandler(ExceptionBundle bundle);

    /// <summary>
    /// Builds an ICollectorSession from the session identity, trace interval, target and hub
    /// session id, together with the start and end offsets, record count, first and last record ids
    /// and a timestamp, all as longs.
    /// </summary>
    public delegate ICollectorSession TraceRecordFactory(string sessionId, string name, TimeSpan interval, string target, long hubSessionId, string configId, long startOffset, long endOffset, long recordCount, long firstRecordId, long lastRecordId, long timestamp);

    public delegate void AlertTriggeredHandler(Alert alert, AlertAction action, AlertCondition condition, AlertRepeatMode repeatMode, bool isRaised, ITraceEventArgs traceEvent);

    public delegate void AlertRaisedHandler(Alert alert, AlertRepeatMode repeatMode, DateTime timestamp);

    /// <summary>
    /// Off is 0, so a field or default(AlertRepeatMode) that was never set reads as Off.
    /// </summary>
    public enum AlertRepeatMode
    {
        Off = 0,
        Single = 1,
        Multiple = 2
    }

    public delegate void ClientAlertActionHandler(IClientAlertActionEventArgs args);

    public interface IAlertLogSource
    {
        IEnumerable<AlertLogEntryModel> GetLogEntries();
    }

    public delegate void SentinelDataHandler(ISentinelLndDeviceDataArgs args);

    public delegate void MaghubMessageHandler(IMaghubBetaMessageReceivedArgs args);

    public delegate void AgentEnablementHandler(IAgentEnablementChangedArgs args);

    public delegate void CloudConnectConfigUpdateHandler(ICloudConnectConfigChangedArgs args);

    public delegate void DataInfoHandler(IVersionUpdateArgs identity);

    public delegate void DataDetailHandler(ISendSupportTicketArgs record);

    public delegate void CloudConnectAccountHandler(ICloudConnectAccountUpdatedDelegateArgs args);

    public delegate void ActionHandler();

    /// <summary>
    /// Takes address, host name, target, interval, mode, sentinel id, original target, last sample
    /// set id, a persisted flag and start ticks. SessionSyncFactory below builds the same
    /// CallSession from a sync state instead.
    /// </summary>
    public delegate CallSession SessionFactory(string sessionId, IPAddress address, string hostName, string target, TimeSpan interval, string configId, long hubSessionId, CollectorMode mode, string sentinelId, string originalTarget, long lastSampleSetDbId, bool persisted, long startTicks);

    public delegate CallSession SessionSyncFactory(string sessionId, ISessionSyncState syncState);

    public delegate void AlertActionHandler(Alert alert, AlertAction action, string message);
}
