using System.Reflection;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// How a live share viewer got in: none, or a share link's id and password.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum LiveShareType
    {
        None,
        BasicAuth
    }
}
