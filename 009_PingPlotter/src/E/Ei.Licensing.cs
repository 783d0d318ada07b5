using System.Threading.Tasks;
using Remoting;
using Seldevel.Licensing;

namespace E
{
    /// <summary>
    /// The licence service as the app sees it over its connection to the engine service: the service's "ILicenseService"
    /// singleton.
    /// </summary>
    public class Ei : Remotable, ILicenseService
    {
        public Ei(string contractID, IClientTransport transport) : base(contractID, transport)
        {
        }

        /// <summary>
        /// Waits until the service answers with its current licence.
        /// </summary>
        public Task A() => DoRemoteFunctionAsync<ILicense>(nameof(GetCurrent));

        // The service's answer is sent back, not the values it puts in the out parameters: those are the same check's here.
        public bool CanApplyLicenseKey(string licenseKey, out DeviceDiscovery.KeyApplyResult parsedKey, out string error)
        {
            IcmpSockets.LicenseRecord.A(licenseKey, out parsedKey, out error);
            return DoRemoteFunction<bool>(nameof(CanApplyLicenseKey), licenseKey, null, null);
        }
        public event DeviceDiscovery.LicenseHandler LicenseApplied { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event DeviceDiscovery.LicenseHandler RemoteLicenseApplied { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public ILicense ValidateLicense() => DoRemoteFunction<ILicense>(nameof(ValidateLicense));
        public Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride) => DoRemoteFunctionAsync<ILicense>(nameof(ValidateLicenseKey), licenseKey, username, email, overuseOverride);
        public Task<ILicense> HandlePowerUpUrl(System.Uri uri) => DoRemoteFunctionAsync<ILicense>(nameof(HandlePowerUpUrl), uri);
        public void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode) => DoRemoteFunction(nameof(ApplyLicense), licenseID, effectiveMode);
        public void ContinueOveruse(string licenseID) => DoRemoteFunction(nameof(ContinueOveruse), licenseID);
        public void RefreshFromServer(string licenseID) => DoRemoteFunction(nameof(RefreshFromServer), licenseID);
        public ILicense ChangeEffectiveMode(LicenseStatusMode mode) => DoRemoteFunction<ILicense>(nameof(ChangeEffectiveMode), mode);
        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode) => DoRemoteFunction(nameof(ApplyLicenseOnRestart), licenseID, mode);
        public ILicense GetCurrent() => DoRemoteFunction<ILicense>(nameof(GetCurrent));
        public string[] GetDebugInfo(bool incBundleValues, bool includeKey) => DoRemoteFunction<string[]>(nameof(GetDebugInfo), incBundleValues, includeKey);
        public LicenseStatusMode GetStoredEffectiveMode() => DoRemoteFunction<LicenseStatusMode>(nameof(GetStoredEffectiveMode));
    }
}
