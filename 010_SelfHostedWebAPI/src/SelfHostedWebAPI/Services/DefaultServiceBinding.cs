using System.Reflection;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Resolves the targets the web interface is given (the data service, the sidekick).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class HostResolver
    {
    }

    /// <summary>
    /// The resolver the self-hosted web server binds: the engine's own machine.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class DefaultServiceBinding : HostResolver
    {
    }
}
