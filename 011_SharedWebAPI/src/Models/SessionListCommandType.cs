using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// What to do with the stored sessions a session list command names.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum SessionListCommandType
    {
        Load,
        Delete,
        Download
    }
}
