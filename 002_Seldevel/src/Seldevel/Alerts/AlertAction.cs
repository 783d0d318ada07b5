using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Annotations;
using Mustache;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts.ActionParams;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    /// <summary>
    /// An action of an alert, performed for the alert's host as the condition's state and the action's trigger
    /// say. Its [Setting] members come from the action's config; the host program sets the services it uses.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class AlertAction : SettingsBase
    {
        public abstract string TypeID { get; }

        public abstract string TypeName { get; }

        public virtual bool CloudAccessible => false;

        /// <summary>
        /// Performed by the clients (the GUI), which the alert system tells through its events.
        /// </summary>
        public virtual bool ClientSide => false;

        public int ID { get; set; }

        public string Name { get; set; }

        public string ActionType { get; set; }

        public ConditionStateTrigger StateTrigger { get; set; }

        public ICollector Collector { get; set; }

        public IHost Host { get; set; }

        public Alert Alert { get; set; }

        public IPingServer PingServer { get; set; }

        public IAlertSystem AlertSystem { get; set; }

        public ILicenseService LicenseService { get; set; }

        public string LastPerformResultDescription { get; set; }

        public abstract void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs);

        /// <summary>
        /// Performs the action once for the alert's host as a test, as if the condition started failing; the
        /// result as JSON for the editor.
        /// </summary>
        public virtual string PerformTestAlert()
        {
            PerformAction(AlertRepeatMode.Multiple, true, null);
            return new JObject { ["message"] = LastPerformResultDescription }.ToString();
        }

        protected virtual void PerformStart()
        {
        }

        protected virtual void PerformStop()
        {
        }

        /// <summary>
        /// What the server does in place of a client-side action: it only notes the result.
        /// </summary>
        public virtual void StubPerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
        }

        public void Start()
        {
            PerformStart();
        }

        public void Stop()
        {
            PerformStop();
        }

        public AlertTemplateDataSource CreateDefaultTemplateDataSource()
        {
            return new AlertTemplateDataSource
            {
                Host = Host,
                Collector = Collector,
                AlertName = Alert?.Name ?? Name,
                AlertAction = this
            };
        }

        /// <summary>
        /// The template filled from the data source (the default one when none is given); the template as it
        /// is when it cannot be read or filled and that is allowed.
        /// </summary>
        public string RenderTemplate(string template, AlertTemplateDataSource dataSource, FormatCompiler compiler, bool allowParsingFailure = false)
        {
            if (string.IsNullOrEmpty(template))
                return template ?? string.Empty;
            try
            {
                return (compiler ?? new FormatCompiler()).Compile(template).Render(dataSource ?? CreateDefaultTemplateDataSource());
            }
            catch (Exception) when (allowParsingFailure)
            {
                return template;
            }
        }

        /// <summary>
        /// An error of the action's own work (a queued request, a rendering) goes to the alert's log.
        /// </summary>
        protected void TriggerContextException(Exception ex)
        {
            FileWatch.Logger.Log(TypeID + ": " + ex);
            Alert?.WriteToAlertEventLog(this, ex.Message);
        }

        /// <summary>
        /// The file name of an attachment tag's file for the collector's target ("example.com-timegraph.png").
        /// </summary>
        public static string GetAttachmentFilename(ICollector collector, string token)
        {
            var target = collector?.TargetHost?.PreferredName ?? collector?.OriginalTarget ?? "target";
            target = new string(target.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c).ToArray());
            return target + "-" + token + (token == Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP ? ".pp2" : ".png");
        }
    }
}
