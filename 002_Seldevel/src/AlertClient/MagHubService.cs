using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Annotations;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages;
using MagHubShared.Messaging.Messages.HubMessages;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace AlertClient
{
    /// <summary>
    /// The engine's PingPlotter Cloud clients as the settings set them up: the agent (sentinel) client while the server
    /// settings hold an agent config URL, the console (Magneto) client once a console config URL is given; and the hub's
    /// web API for what sets them up (console activation and licence entitlement, agent config links).
    /// </summary>
    public class MagHubService
    {
        // The hub asked when no config URL names one: the PingPlotter Cloud stand-in (stubs/MagHub).
        private static readonly Uri DefaultHub = new Uri("http://127.0.0.1:48083/");
        private static readonly TimeSpan SentinelHeartbeatInterval = TimeSpan.FromMinutes(1);

        private readonly SettingStorage settings;
        private readonly string machineID;
        private readonly string version;
        private readonly int platform = (int)(OperatingSystem.IsMacOS() ? ClientPlatform.Mac : ClientPlatform.Linux);
        private readonly HttpClient httpClient = new HttpClient();
        private string sentinelConfigUrl;
        private MagHubConfigUrl magnetoConfigUrl;

        /// <summary>
        /// A new agent client, set up from a changed agent config URL.
        /// </summary>
        public event Action<SentinelClient> SentinelClientCreated;

        public SentinelClient SentinelClient { get; private set; }
        public MagnetoClient MagnetoClient { get; private set; }

        /// <summary>
        /// The hub a console activation URL named.
        /// </summary>
        public Uri ActivationHub { get; set; }

        public MagHubService(SettingStorage settings, string machineID, string version)
        {
            this.settings = settings;
            this.machineID = machineID;
            this.version = version;
        }

        /// <summary>
        /// Brings the clients in line with the settings (a client whose config URL changed is replaced, one whose URL is
        /// gone is closed), and starts their connections when asked.
        /// </summary>
        public void UpdateMagHubClients(bool startConnections)
        {
            lock (this)
            {
                CloudServerSettings cloudSettings = settings.GetServerSettings().CloudServerSettings;
                string configUrl = cloudSettings.IsSentinelClient ? cloudSettings.SentinelConfigProtocolUrl : null;
                if (configUrl != sentinelConfigUrl)
                {
                    SentinelClient?.Close();
                    SentinelClient = null;
                    sentinelConfigUrl = configUrl;
                    if (MagHubConfigUrl.TryParse(configUrl, out MagHubConfigUrl url))
                    {
                        SentinelClient = new SentinelClient(url, machineID, version, platform,
                            LastMessageID(settings.GetMagHubClientSettings().SentinelLastMessageIDs, url.UniqueID),
                            httpClient: httpClient, heartbeatInterval: SentinelHeartbeatInterval);
                        SentinelClientCreated?.Invoke(SentinelClient);
                    }
                }

                if (MagnetoClient == null && magnetoConfigUrl != null)
                {
                    MagnetoClient = new MagnetoClient(magnetoConfigUrl, machineID, version, platform,
                        LastMessageID(settings.GetMagHubClientSettings().MagnetoLastMessageIDs, magnetoConfigUrl.UniqueID), httpClient);
                }

                if (startConnections)
                {
                    SentinelClient?.StartConnectionMaintainer();
                    MagnetoClient?.StartConnectionMaintainer();
                }
            }
        }

        private static long LastMessageID(Dictionary<string, long> lastMessageIDs, string uniqueID)
        {
            return uniqueID != null && lastMessageIDs.TryGetValue(uniqueID, out long id) ? id : 0;
        }

        /// <summary>
        /// Makes this engine the console the config URL names, and connects it.
        /// </summary>
        public void UseMagnetoConfigUrl(MagHubConfigUrl configUrl)
        {
            lock (this)
            {
                MagnetoClient?.Close();
                MagnetoClient = null;
                magnetoConfigUrl = configUrl;
            }
            UpdateMagHubClients(true);
        }

        /// <summary>
        /// Activates this engine as a console with the activation key of a console activation URL.
        /// </summary>
        public async Task<bool> ActivateMagneto(string activationKey, string userName, string machineId)
        {
            var response = await PostAsync<LicenseKeyEntitlementResponse>(ActivationHub ?? DefaultHub, "api/activate",
                new { ActivationKey = activationKey, UserName = userName, MachineID = machineId });
            if (response.Success && MagHubConfigUrl.TryParse(response.MagnetoConfigUrl, out MagHubConfigUrl configUrl))
            {
                UseMagnetoConfigUrl(configUrl);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The console config URL the hub gives a licence with PingPlotter Cloud; the hub's error when it gives none.
        /// </summary>
        public async Task<LicenseKeyEntitlementResponse> EnableMagnetoFromLicense(string licenseKey, string magnetoName)
        {
            var response = await PostAsync<LicenseKeyEntitlementResponse>(DefaultHub, "api/entitlement",
                new { LicenseKey = licenseKey, Name = magnetoName, MachineID = machineID });
            if (response.Success && MagHubConfigUrl.TryParse(response.MagnetoConfigUrl, out MagHubConfigUrl configUrl))
                UseMagnetoConfigUrl(configUrl);
            return response;
        }

        /// <summary>
        /// The agent config URL of the agent link (config link id) an agent configuration names; null when the hub knows none.
        /// </summary>
        public async Task<string> GetAutoSentinelLinkFromConfig(CloudConnectAgentConfig config)
        {
            var response = await PostAsync<MagicAgentEnablementResponse>(SentinelClient?.HubEndPoint ?? DefaultHub, "api/agentlink",
                new { config.MachineID, config.AgentName, config.ConfigLinkID });
            return response.Success ? response.SentinelConfigUrl : null;
        }

        private async Task<T> PostAsync<T>(Uri hub, string path, object content)
        {
            try
            {
                using (var body = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await httpClient.PostAsync(new Uri(hub, path), body))
                {
                    response.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (HttpRequestException ex)
            {
                throw new ConnectionException($"PingPlotter Cloud ({hub}) could not be reached: {ex.Message}");
            }
        }
    }
}
