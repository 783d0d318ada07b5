using System;
using System.IO;
using System.Reflection;
using Annotations;
using MetaUI;
using Seldevel.Alerts.ActionParams;
using Seldevel.Model;
using Seldevel.Settings;
using Utils;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Saves an image of the target's graph, on a canvas of the host program's graphics platform, as a PNG file
    /// in the image folder (the user's pictures when none is set).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SaveImage : AlertAction
    {
        public override string TypeID => "SaveImage";

        public override string TypeName => "Save an Image";

        [Setting("")]
        public string ImageFolder { get; set; }

        [Setting(SendEmail.DEFAULT_IMAGE_WIDTH)]
        public double ImageWidth { get; set; }

        [Setting(SendEmail.DEFAULT_TIMEGRAPH_HEIGHT)]
        public double ImageHeight { get; set; }

        [MetaSettingIgnore]
        public SendEmail.CreatePlatformCanvasDelegate CreatePlatformCanvas { get; set; }

        [MetaSettingIgnore]
        public SendEmail.PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var folder = string.IsNullOrEmpty(ImageFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) : ImageFolder;
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Clock.Now.ToString("yyyyMMdd-HHmmss") + "-" + GetAttachmentFilename(Collector, Constants.ALERT_ACTION_ATTACH_TIMEGRAPH));
            var canvas = CreatePlatformCanvas(new NGraphics.Size(ImageWidth, ImageHeight));
            using (var file = File.Create(path))
                canvas.GetImage().SaveAsPng(file);
            LastPerformResultDescription = "Saved " + path;
        }
    }
}
