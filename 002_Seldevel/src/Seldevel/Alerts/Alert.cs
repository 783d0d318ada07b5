using System;
using System.Collections.Generic;
using System.Reflection;
using Annotations;
using Seldevel.Controller;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// An alert at work for one host of one session: its condition is checked on each trace and its actions are
    /// performed as their triggers say.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class Alert
    {
        private readonly object m_Sync = new object();
        private bool m_Failing;
        private DateTime m_Newest;

        public Alert(AlertConfig config, ICollector collector, int hostID, AlertCondition condition, IList<AlertAction> actions)
        {
            Config = config;
            Collector = collector;
            HostID = hostID;
            Condition = condition;
            Actions = actions;
        }

        /// <summary>
        /// An action was performed; isRaised: the condition's state changed with this trace.
        /// </summary>
        public event AlertTriggeredHandler AlertTriggered;

        /// <summary>
        /// A message for the alert log about an action (its failure).
        /// </summary>
        public event AlertActionHandler ActionMessage;

        public AlertConfig Config { get; }

        public int ID => Config.ID;

        public string Name => Config.Name;

        public ICollector Collector { get; }

        public string SessionID => Collector.SessionID;

        public int HostID { get; }

        public AlertCondition Condition { get; }

        public IList<AlertAction> Actions { get; }

        public bool IsFailing => m_Failing;

        public void Start()
        {
            foreach (var action in Actions)
                action.Start();
        }

        public void Stop()
        {
            foreach (var action in Actions)
                action.Stop();
        }

        public void Evaluate(ITraceEventArgs traceEvent)
        {
            lock (m_Sync)
            {
                // A trace older than the newest one judged completed late (it timed out): the next trace reads its samples.
                if (traceEvent.TraceDate < m_Newest)
                    return;
                m_Newest = traceEvent.TraceDate;
                bool failing;
                try
                {
                    failing = Condition.IsMet(Collector, HostID, traceEvent);
                }
                catch (Exception ex)
                {
                    WriteToAlertEventLog(null, ex.Message);
                    return;
                }
                var changed = failing != m_Failing;
                m_Failing = failing;
                var state = failing ? AlertRepeatMode.Multiple : AlertRepeatMode.Single;
                foreach (var action in Actions)
                {
                    if (IsTriggered(action.StateTrigger, failing, changed))
                        Perform(action, state, changed, traceEvent);
                }
            }
        }

        public void WriteToAlertEventLog(AlertAction action, string message)
        {
            ActionMessage?.Invoke(this, action, message);
        }

        private static bool IsTriggered(ConditionStateTrigger trigger, bool failing, bool changed)
        {
            switch (trigger)
            {
                case ConditionStateTrigger.NotifyOnFailAndPass:
                    return changed;
                case ConditionStateTrigger.NotifyOnEveryFail:
                    return failing;
                case ConditionStateTrigger.AlwaysNotifyAction:
                    return true;
                default:
                    return failing && changed;
            }
        }

        private void Perform(AlertAction action, AlertRepeatMode state, bool changed, ITraceEventArgs traceEvent)
        {
            try
            {
                if (action.ClientSide)
                    action.StubPerformAction(state, changed, traceEvent);
                else
                    action.PerformAction(state, changed, traceEvent);
            }
            catch (Exception ex)
            {
                WriteToAlertEventLog(action, ex.Message);
                return;
            }
            AlertTriggered?.Invoke(this, action, Condition, state, changed, traceEvent);
        }
    }
}
