namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class UpdateSettings : SettingsBase
    {
        // where downloaded updates go; empty: the temporary folder
        private string downloadFolder;
        [Setting("", ProductOS.NotSpecified, true)]
        public string DownloadFolder
        {
            get { return downloadFolder; }
            set { downloadFolder = value; }
        }
    }
}
