using System.Reflection;

namespace SharedWebAPI.Data
{
    /// <summary>
    /// Whose key/value store an entry is in.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum KVPType
    {
        Account
    }
}
