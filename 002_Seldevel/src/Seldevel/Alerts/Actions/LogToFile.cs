using System;
using System.IO;
using System.Reflection;
using Annotations;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Appends a line, filled from its template, to a log file (the host program sets the default file).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LogToFile : AlertAction
    {
        public override string TypeID => "LogToFile";

        public override string TypeName => "Log to a File";

        public string DefaultLogFileName => "events";

        [Setting("")]
        public string LogFile { get; set; }

        [Setting("{{Now}}\t{{AlertName}}\t{{Host.FullDisplayName}}")]
        public string LogTemplate { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFile)));
            var line = RenderTemplate(LogTemplate, null, null) + "\t" + (state == AlertRepeatMode.Multiple ? "failing" : "passing");
            File.AppendAllText(LogFile, line + Environment.NewLine);
            LastPerformResultDescription = "Logged to " + LogFile;
        }
    }
}
