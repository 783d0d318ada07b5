using System.Reflection;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The self-hosted server's ISettingsService.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SelfHostedSettingsService : ISettingsService
    {
    }
}
