/*
 * Stores the server's cloud connection state as plain properties that start from their Setting
 * defaults. SettingStorage.UseMagHubConfigUrl sets IsSentinelClient to true and stores the
 * accepted URL in SentinelConfigProtocolUrl. ClearMaghubClientSettings empties that URL and sets
 * the flag back to false. CanUseMaghubUrl allows a new URL only while the flag is false.
 */
namespace Seldevel.Settings.Server
{
    using Common;
    using System.Reflection;

    [Obfuscation(ApplyToMembers = true)]
    public class CloudServerSettings : SettingsBase
    {
        /// <summary>
        /// In free license mode SettingStorage.SaveServerSettings still copies this whole object
        /// into the saved file, as long as both the file and the caller's settings have at least
        /// one configuration.
        /// </summary>
        private bool isSentinelClient;
        [Setting("false", ProductOS.NotSpecified, true)]
        public bool IsSentinelClient
        {
            get { return isSentinelClient; }
            set { isSentinelClient = value; }
        }

        private string agentLinkID;
        [Setting("", ProductOS.NotSpecified, true)]
        public string AgentLinkID
        {
            get { return agentLinkID; }
            set { agentLinkID = value; }
        }

        private string agentName;

        [Setting("", ProductOS.NotSpecified, true)]
        public string AgentName
        {
            get { return agentName; }
            set { agentName = value; }
        }

        private string sentinelConfigProtocolUrl;
        [Setting("", ProductOS.NotSpecified, true)]
        public string SentinelConfigProtocolUrl
        {
            get { return sentinelConfigProtocolUrl; }
            set { sentinelConfigProtocolUrl = value; }
        }

        private string deletedSentinelConfigProtocolUrl;
        [Setting("", ProductOS.NotSpecified, true)]
        public string DeletedSentinelConfigProtocolUrl
        {
            get { return deletedSentinelConfigProtocolUrl; }
            set { deletedSentinelConfigProtocolUrl = value; }
        }
    }
}
