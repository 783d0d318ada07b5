using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// What a grid lists: one target's hops, a summary's targets, an agent's targets, or a summary shown by a live share link.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum ListType
    {
        Target,
        Summary,
        Sentinel,
        LiveShare
    }
}
