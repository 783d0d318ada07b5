namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class EmailSettings : SettingsBase
    {
        private string returnAddress;
        [Setting("", ProductOS.NotSpecified, true)]
        public string ReturnAddress
        {
            get { return returnAddress; }
            set { returnAddress = value; }
        }

        private string smtpServer;
        [Setting("", ProductOS.NotSpecified, true)]
        public string SmtpServer
        {
            get { return smtpServer; }
            set { smtpServer = value; }
        }

        private int serverPort;
        [Setting(25, ProductOS.NotSpecified, true)]
        public int ServerPort
        {
            get { return serverPort; }
            set { serverPort = value; }
        }

        private bool useStartTls;
        [Setting(true, ProductOS.NotSpecified, true)]
        public bool UseStartTls
        {
            get { return useStartTls; }
            set { useStartTls = value; }
        }

        private bool useSmtpAuth;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool UseSmtpAuth
        {
            get { return useSmtpAuth; }
            set { useSmtpAuth = value; }
        }

        private string smtpServerUsername;
        [Setting("", ProductOS.NotSpecified, true)]
        public string SmtpServerUsername
        {
            get { return smtpServerUsername; }
            set { smtpServerUsername = value; }
        }

        private string smtpServerPassword;
        [Setting("", ProductOS.NotSpecified, true)]
        public string SmtpServerPassword
        {
            get { return smtpServerPassword; }
            set { smtpServerPassword = value; }
        }
    }
}
