using System.Reflection;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// The web interface's settings service (SelfHostedSettingsService), which the server registers; nothing calls a member of it.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface ISettingsService
    {
    }
}
