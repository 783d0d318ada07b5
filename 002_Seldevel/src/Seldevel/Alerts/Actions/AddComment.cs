using System.Reflection;
using Annotations;
using IcmpSockets;
using Seldevel.Model;
using Seldevel.Settings;
using Utils;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Adds a comment, filled from its template, to the session at the time of the trace.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AddComment : AlertAction
    {
        public override string TypeID => "AddComment";

        public override string TypeName => "Add a Comment";

        [Setting("Alert \"{{AlertName}}\" fired for {{Host.FullDisplayName}}")]
        public string CommentTemplate { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var text = RenderTemplate(CommentTemplate, null, null);
            Collector.UpdateComment(new Comment(traceEventArgs?.TraceDate ?? Clock.Now, text), CommentAction.Create);
            LastPerformResultDescription = "Comment added: " + text;
        }
    }
}
