using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The actions a live share viewer may ask for on the summary shared with them.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum LiveShareActionType
    {
        ReresolveHost
    }
}
