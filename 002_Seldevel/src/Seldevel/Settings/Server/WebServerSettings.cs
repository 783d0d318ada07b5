namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class WebServerSettings : SettingsBase
    {
        private bool serverEnabled;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool ServerEnabled
        {
            get { return serverEnabled; }
            set { serverEnabled = value; }
        }

        private int port;
        [Setting(8080, ProductOS.NotSpecified, true)]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        private int securePort;
        [Setting(8443, ProductOS.NotSpecified, true)]
        public int SecurePort
        {
            get { return securePort; }
            set { securePort = value; }
        }

        private bool enableHTTPS;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool EnableHTTPS
        {
            get { return enableHTTPS; }
            set { enableHTTPS = value; }
        }

        private bool forceHTTPS;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool ForceHTTPS
        {
            get { return forceHTTPS; }
            set { forceHTTPS = value; }
        }

        private string certificatePath;
        [Setting("", ProductOS.NotSpecified, true)]
        public string CertificatePath
        {
            get { return certificatePath; }
            set { certificatePath = value; }
        }

        private string certificatePassword;
        [Setting("", ProductOS.NotSpecified, true)]
        public string CertificatePassword
        {
            get { return certificatePassword; }
            set { certificatePassword = value; }
        }

        private bool useLetsEncrypt;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool UseLetsEncrypt
        {
            get { return useLetsEncrypt; }
            set { useLetsEncrypt = value; }
        }

        private string letsEncryptDomain;
        [Setting("", ProductOS.NotSpecified, true)]
        public string LetsEncryptDomain
        {
            get { return letsEncryptDomain; }
            set { letsEncryptDomain = value; }
        }

        private string letsEncryptEmailAddress;
        [Setting("", ProductOS.NotSpecified, true)]
        public string LetsEncryptEmailAddress
        {
            get { return letsEncryptEmailAddress; }
            set { letsEncryptEmailAddress = value; }
        }

        private bool authenticate;
        [Setting(false, ProductOS.NotSpecified, true)]
        public bool Authenticate
        {
            get { return authenticate; }
            set { authenticate = value; }
        }

        private string username;
        [Setting("admin", ProductOS.NotSpecified, true)]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        private string password;
        [Setting("", ProductOS.NotSpecified, true)]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        // targets offered in the web interface's target box; none: its own list
        private string[] defaultTraceTargetHistory;
        public string[] DefaultTraceTargetHistory
        {
            get { return defaultTraceTargetHistory; }
            set { defaultTraceTargetHistory = value; }
        }
    }
}
