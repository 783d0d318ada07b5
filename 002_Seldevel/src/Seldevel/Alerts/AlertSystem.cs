using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Annotations;
using FileWatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Utils;

namespace Seldevel.Alerts
{
    /// <summary>
    /// The engine's alerts: their configs and bindings to hosts (kept in the data directory), the alerts at work
    /// for the hosts of the running collectors, checked on each trace, and the log of what their actions did.
    /// Clients reach it as the service singleton "IAlertSystem"; client-side actions go to them as events.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertSystem : RemotableService, IAlertSystem
    {
        private const int LogLimit = 1000;

        private readonly object m_Sync = new object();
        private readonly IPingServer m_PingServer;
        private readonly string m_ConfigFile;
        private readonly string m_LogFile;
        private readonly AlertConfigCollections m_Configs;
        private readonly List<AlertLogEntry> m_Log;
        private readonly Dictionary<string, Alert> m_Alerts = new Dictionary<string, Alert>();
        private readonly Dictionary<string, (ICollector Collector, Archive.TraceEventNotifier Handler)> m_Collectors = new Dictionary<string, (ICollector, Archive.TraceEventNotifier)>();

        public event ClientAlertActionHandler2 ClientAlertActionFired;
        public event ClientAlertActionHandler ClientAlertActionTested;

        public AlertSystem(IServerTransport transport, IPingServer pingServer, string dataDirectory)
            : base(transport, nameof(IAlertSystem), true)
        {
            m_PingServer = pingServer;
            m_ConfigFile = Path.Combine(dataDirectory, "alerts.json");
            m_LogFile = Path.Combine(dataDirectory, "alertlog.json");
            m_Configs = Load(m_ConfigFile, new AlertConfigCollections());
            m_Log = Load(m_LogFile, new List<AlertLogEntry>());
        }

        public Dictionary<string, AlertActionType> AlertActions { get; } = new Dictionary<string, AlertActionType>();

        public Dictionary<string, AlertConditionType> AlertConditions { get; } = new Dictionary<string, AlertConditionType>();

        public EmailSettings EmailSettings { get; set; }

        public ConditionStateTrigger[] ConditionStateTriggers => (ConditionStateTrigger[])Enum.GetValues(typeof(ConditionStateTrigger));

        /// <summary>
        /// Puts the alerts to work for the collectors running now and those started later.
        /// </summary>
        public void Start()
        {
            m_PingServer.CollectionStatusEvent += OnCollectionStatus;
            foreach (var collectorID in m_PingServer.GetRunningCollectorsIDs())
                Attach(collectorID);
        }

        public void Stop()
        {
            m_PingServer.CollectionStatusEvent -= OnCollectionStatus;
            foreach (var collectorID in m_Collectors.Keys.ToArray())
                Detach(collectorID);
        }

        public string GetAlertActionName(string alertActionTypeID)
        {
            return AlertActions.TryGetValue(alertActionTypeID, out var type) ? type.Name : alertActionTypeID;
        }

        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
        {
            lock (m_Log)
                return m_Log.ToArray();
        }

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
        {
            if (!m_Configs.SessionHostAlertBindings.TryGetValue(sessionID, out var bindings))
                return Array.Empty<ISessionAlertConfig>();
            return bindings.Select(b => (ISessionAlertConfig)new SessionAlertConfig { AlertID = b.AlertID, HostID = b.HostID }).ToArray();
        }

        public int GetAlertConfigCount()
        {
            return m_Configs.AlertConfigs.Count;
        }

        /// <summary>
        /// Stores the bundles (new configs, ID 0, get the next free IDs) and puts their alerts to work anew.
        /// </summary>
        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            var alertIDs = new List<int>();
            lock (m_Sync)
            {
                foreach (var bundle in configBundles)
                {
                    if (bundle.ConditionConfig.ID <= 0)
                        bundle.ConditionConfig.ID = NextID(m_Configs.ConditionConfigs.Keys);
                    int nextActionID = NextID(m_Configs.ActionsConfigs.Keys.Concat(bundle.ActionConfigs.Select(a => a.ID)));
                    foreach (var action in bundle.ActionConfigs.Where(a => a.ID <= 0))
                        action.ID = nextActionID++;
                    if (bundle.AlertConfig.ID <= 0)
                        bundle.AlertConfig.ID = NextID(m_Configs.AlertConfigs.Keys);
                    bundle.AlertConfig.ConditionID = bundle.ConditionConfig.ID;
                    bundle.AlertConfig.ActionIDs = bundle.ActionConfigs.Select(a => a.ID).ToList();
                    m_Configs.UpsertComponentConfigBundle(bundle);
                    alertIDs.Add(bundle.AlertConfig.ID);
                }
                Save(m_ConfigFile, m_Configs);
            }
            RefreshRunningAlerts(alertIDs.ToArray());
        }

        public void AddHostToAlert(int alertID, string sessionID, int hostID)
        {
            lock (m_Sync)
            {
                var bindings = m_Configs.SessionHostAlertBindings.GetOrAdd(sessionID, ImmutableList<SessionHostAlertBinding>.Empty);
                if (bindings.Any(b => b.AlertID == alertID && b.HostID == hostID))
                    return;
                var id = NextID(m_Configs.SessionHostAlertBindings.Values.SelectMany(list => list.Select(b => b.ID)));
                m_Configs.SessionHostAlertBindings[sessionID] = bindings.Add(new SessionHostAlertBinding(id, alertID, sessionID, hostID));
                Save(m_ConfigFile, m_Configs);
                foreach (var collector in m_Collectors.Values.Select(c => c.Collector).Where(c => c.SessionID == sessionID))
                    StartAlert(alertID, collector, hostID);
            }
        }

        /// <summary>
        /// Binds the alert to every host whose address the mask matches (a new binding for maskID 0); its ID.
        /// </summary>
        public string AddMaskToAlert(int alertID, int maskID, string mask)
        {
            lock (m_Sync)
            {
                var binding = new HostMaskAlertBinding
                {
                    ID = maskID > 0 ? maskID : NextID(m_Configs.HostMaskAlertBindings.Select(b => b.ID)),
                    AlertID = alertID,
                    IPMask = new IPAddressMask(mask)
                };
                m_Configs.HostMaskAlertBindings = m_Configs.HostMaskAlertBindings.RemoveAll(b => b.ID == binding.ID).Add(binding);
                Save(m_ConfigFile, m_Configs);
                return binding.ID.ToString();
            }
        }

        /// <summary>
        /// Makes the alerts at work with these IDs anew from their configs (those whose config is gone stop).
        /// </summary>
        public void RefreshRunningAlerts(int[] alertIds)
        {
            lock (m_Sync)
            {
                foreach (var pair in m_Alerts.Where(p => alertIds.Contains(p.Value.ID)).ToArray())
                {
                    pair.Value.Stop();
                    m_Alerts.Remove(pair.Key);
                }
                foreach (var collector in m_Collectors.Values.Select(c => c.Collector))
                    StartAlerts(collector, alertIds);
            }
        }

        /// <summary>
        /// Performs the bundle's (first) action once for the host as a test, under the bundle's alert and condition;
        /// a client-side action goes to the clients. The action's result for the editor.
        /// </summary>
        public string TestAlertAction(AlertComponentConfigBundle bundle, string sessionID, int hostID)
        {
            var collector = m_PingServer.GetCollectorByID(m_PingServer.GetCollectorIDBySessionID(sessionID));
            var alert = CreateAlert(bundle.AlertConfig, bundle.ConditionConfig, bundle.ActionConfigs.Take(1), collector, hostID);
            var action = alert.Actions.Single();
            if (!action.ClientSide)
                return action.PerformTestAlert();
            ClientAlertActionTested?.Invoke(CreateClientArgs(alert, action, false, true, null));
            return new JObject { ["message"] = "The test was sent to the clients." }.ToString();
        }

        private void OnCollectionStatus(ICollectorStatusEventArgs args)
        {
            if (args.Action == CollectorAction.Started)
                Attach(args.CollectorID);
            else if (args.Action == CollectorAction.Closed)
                Detach(args.CollectorID);
        }

        private void Attach(string collectorID)
        {
            lock (m_Sync)
            {
                if (m_Collectors.ContainsKey(collectorID))
                    return;
                var collector = m_PingServer.GetCollectorByID(collectorID);
                if (collector == null)
                    return;
                Archive.TraceEventNotifier handler = args => OnTraceComplete(collector, args);
                collector.TraceCompleteEvent += handler;
                m_Collectors[collectorID] = (collector, handler);
                StartAlerts(collector, null);
            }
        }

        private void Detach(string collectorID)
        {
            lock (m_Sync)
            {
                if (!m_Collectors.TryGetValue(collectorID, out var attached))
                    return;
                attached.Collector.TraceCompleteEvent -= attached.Handler;
                m_Collectors.Remove(collectorID);
                foreach (var pair in m_Alerts.Where(p => p.Value.Collector == attached.Collector).ToArray())
                {
                    pair.Value.Stop();
                    m_Alerts.Remove(pair.Key);
                }
            }
        }

        private void OnTraceComplete(ICollector collector, ITraceEventArgs args)
        {
            Alert[] alerts;
            lock (m_Sync)
            {
                foreach (var hostID in args.RouteHosts ?? Array.Empty<int>())
                {
                    var address = collector.GetHost(hostID)?.IPAddress;
                    foreach (var binding in m_Configs.HostMaskAlertBindings.Where(b => address != null && b.IPMask.Matches(address)))
                        StartAlert(binding.AlertID, collector, hostID);
                }
                alerts = m_Alerts.Values.Where(a => a.Collector == collector).ToArray();
            }
            foreach (var alert in alerts)
                alert.Evaluate(args);
        }

        private void StartAlerts(ICollector collector, int[] alertIds)
        {
            if (!m_Configs.SessionHostAlertBindings.TryGetValue(collector.SessionID, out var bindings))
                return;
            foreach (var binding in bindings.Where(b => alertIds == null || alertIds.Contains(b.AlertID)))
                StartAlert(binding.AlertID, collector, binding.HostID);
        }

        private void StartAlert(int alertID, ICollector collector, int hostID)
        {
            var key = alertID + ":" + collector.CollectorID + ":" + hostID;
            if (m_Alerts.ContainsKey(key) || !m_Configs.AlertConfigs.TryGetValue(alertID, out var config) ||
                !m_Configs.ConditionConfigs.TryGetValue(config.ConditionID, out var conditionConfig))
                return;
            var actionConfigs = config.ActionIDs.Where(m_Configs.ActionsConfigs.ContainsKey).Select(id => m_Configs.ActionsConfigs[id]);
            var alert = CreateAlert(config, conditionConfig, actionConfigs, collector, hostID);
            alert.AlertTriggered += OnAlertTriggered;
            alert.ActionMessage += (a, action, message) => AddLogEntry(a, action, a.IsFailing ? ConditionTriggeredState.FailUnchanged : ConditionTriggeredState.PassUnchanged, message);
            alert.Start();
            m_Alerts[key] = alert;
            collector.SetHostHasAlert(hostID, true);
        }

        private Alert CreateAlert(AlertConfig config, AlertConditionConfig conditionConfig, IEnumerable<AlertActionConfig> actionConfigs, ICollector collector, int hostID)
        {
            var condition = AlertConditions[conditionConfig.ConditionType].Constructor();
            condition.SetConfig(conditionConfig);
            var host = collector?.GetHost(hostID);
            var actions = new List<AlertAction>();
            foreach (var actionConfig in actionConfigs.Where(a => AlertActions.ContainsKey(a.ActionType)))
            {
                var action = AlertActions[actionConfig.ActionType].Constructor();
                action.ID = actionConfig.ID;
                action.Name = actionConfig.Name;
                action.StateTrigger = actionConfig.StateTrigger;
                action.Collector = collector;
                action.Host = host;
                if (actionConfig.ConfigData != null)
                    SettingsBase.DeserializeInto(actionConfig.ConfigData.ToString(), action);
                actions.Add(action);
            }
            var alert = new Alert(config, collector, hostID, condition, actions);
            actions.ForEach(a => a.Alert = alert);
            return alert;
        }

        private void OnAlertTriggered(Alert alert, AlertAction action, AlertCondition condition, AlertRepeatMode repeatMode, bool isRaised, ITraceEventArgs traceEvent)
        {
            var failing = repeatMode == AlertRepeatMode.Multiple;
            var state = failing ? (isRaised ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.FailUnchanged)
                                : (isRaised ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.PassUnchanged);
            AddLogEntry(alert, action, state, action.LastPerformResultDescription);
            if (action.ClientSide)
                ClientAlertActionFired?.Invoke(CreateClientArgs(alert, action, !failing, isRaised, traceEvent));
        }

        private ClientAlertActionFiredArgs CreateClientArgs(Alert alert, AlertAction action, bool passed, bool changed, ITraceEventArgs traceEvent)
        {
            return new ClientAlertActionFiredArgs
            {
                AlertID = alert.ID,
                AlertName = alert.Name,
                HostID = alert.HostID,
                SessionID = alert.Collector?.SessionID,
                AlertActionID = action.ID,
                AlertActionType = action.ActionType ?? action.TypeID,
                SerializedAlertAction = action.SerializeAsJObject().ToString(),
                ConditionStatePassed = passed,
                ConditionStateChanged = changed,
                TraceEventArgs = traceEvent,
                ConditionConfig = JsonConvert.SerializeObject(alert.Condition.GetConfig())
            };
        }

        private void AddLogEntry(Alert alert, AlertAction action, ConditionTriggeredState state, string description)
        {
            lock (m_Log)
            {
                m_Log.Add(new AlertLogEntry
                {
                    ID = NextID(m_Log.Select(e => e.ID)),
                    AlertID = alert.ID,
                    AlertActionID = action?.ID ?? 0,
                    AlertActionType = action?.ActionType ?? action?.TypeID,
                    AlertConditionID = alert.Config.ConditionID,
                    SessionID = alert.SessionID,
                    HostID = alert.HostID,
                    Timestamp = Clock.Now,
                    ConditionState = state,
                    ActionDesc = description
                });
                if (m_Log.Count > LogLimit)
                    m_Log.RemoveRange(0, m_Log.Count - LogLimit);
                Save(m_LogFile, m_Log);
            }
        }

        private static int NextID(IEnumerable<int> ids)
        {
            return ids.DefaultIfEmpty(0).Max() + 1;
        }

        private static T Load<T>(string path, T empty)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? empty : empty;
        }

        private static void Save(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
