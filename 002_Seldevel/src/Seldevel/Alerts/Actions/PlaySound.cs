using System.Reflection;
using Annotations;
using FileWatch;
using MetaUI;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Plays a sound file (a path, or a file name in the program's Sounds folder) through the host program's player; without
    /// one it only notes the sound it would play.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class PlaySound : AlertAction
    {
        public override string TypeID => "PlaySound";

        public override string TypeName => "Play a Sound";

        [Setting("alert.wav")]
        public string SoundFile { get; set; }

        [MetaSettingIgnore]
        public System.Action<string> HandleSoundCallback { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            if (HandleSoundCallback != null)
                HandleSoundCallback(SoundFile);
            else
                Logger.Log("Alert sound (no player): " + SoundFile);
            LastPerformResultDescription = "Played " + SoundFile;
        }
    }
}
