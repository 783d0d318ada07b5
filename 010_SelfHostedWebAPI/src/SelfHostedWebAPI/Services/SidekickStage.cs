using System.Reflection;

namespace SelfHostedWebAPI.Services
{
    [Obfuscation(ApplyToMembers = true)]
    public enum SidekickStage
    {
        Disabled,
        Uninitialized,
        DiscoveringTargets,
        Running,
        Done
    }
}
