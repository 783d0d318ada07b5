using System;
using System.IO;
using System.Reflection;
using Annotations;
using Seldevel.Alerts.ActionParams;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;
using Utils;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Saves the target's samples of the last span as a .pp2 file in the folder (the host program sets the default).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SavePP2Action : AlertAction
    {
        public override string TypeID => "SavePP2";

        public override string TypeName => "Save a PP2 File";

        [Setting("")]
        public string PP2Path { get; set; }

        [Setting(Constants.ALERT_ACTION_ATTACH_PARAM_OF_LAST_DEFAULT_VALUE)]
        public string OfLast { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var end = Collector.GetDataTemporals().End;
            var bytes = PingServer.SavePP2(Collector.CollectorID, end - TimeSpanParser.TimeSpanFromString(OfLast), end, -1, LicenseService.GetCurrent().EffectiveMode).GetAwaiter().GetResult();
            Directory.CreateDirectory(PP2Path);
            var path = Path.Combine(PP2Path, Clock.Now.ToString("yyyyMMdd-HHmmss") + "-" + GetAttachmentFilename(Collector, Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP));
            File.WriteAllBytes(path, bytes);
            LastPerformResultDescription = "Saved " + path;
        }
    }
}
