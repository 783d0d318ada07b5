/*
 * Holds three server-side ad hoc options as plain get/set properties over backing fields. The
 * SettingsBase constructor gives each marked property its default from the Setting attribute and
 * converts string defaults to the property type, so PersistTimeThresholdMinutes starts at 5.0.
 * Only values that differ from these defaults get serialized.
 */
namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class AdHocSettings : SettingsBase
    {
        private bool startNewSessionsAdHocMode;
        [Setting("false", ProductOS.NotSpecified, true)]
        public bool StartNewSessionsAdHocMode
        {
            get { return startNewSessionsAdHocMode; }
            set { startNewSessionsAdHocMode = value; }
        }

        private bool persistAdHocsOverTime;
        [Setting("true", ProductOS.NotSpecified, true)]
        public bool PersistAdHocsOverTime
        {
            get { return persistAdHocsOverTime; }
            set { persistAdHocsOverTime = value; }
        }

        private double persistTimeThresholdMinutes;

        [Setting("5", ProductOS.NotSpecified, true)]
        public double PersistTimeThresholdMinutes
        {
            get { return persistTimeThresholdMinutes; }
            set { persistTimeThresholdMinutes = value; }
        }
    }
}
