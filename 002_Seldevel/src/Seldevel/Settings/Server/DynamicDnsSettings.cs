/*
 * Holds the dynamic DNS options as plain properties that SettingsBase initializes from their
 * Setting defaults. Defaults may be strings or typed values: "1" becomes the int 1 and "5" the
 * double 5.0 through invariant-culture conversion, while the bool true is used as it stands.
 */
namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class DynamicDnsSettings : SettingsBase
    {
        private int updateMode;
        [Setting("1", ProductOS.NotSpecified, true)]
        public int UpdateMode
        {
            get { return updateMode; }
            set { updateMode = value; }
        }

        private double refreshIntervalMinutes;
        [Setting("5", ProductOS.NotSpecified, true)]
        public double RefreshIntervalMinutes
        {
            get { return refreshIntervalMinutes; }
            set { refreshIntervalMinutes = value; }
        }

        private bool createComment;
        [Setting(true, ProductOS.NotSpecified, true)]
        public bool CreateComment
        {
            get { return createComment; }
            set { createComment = value; }
        }
    }
}
