using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using SharedWebAPI.Data;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// Key/value pairs kept per KVPType (api/kvp).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface IKVPService
    {
        Task<string> GetKeyValue(KVPType kvpType, string key);

        Task<bool> SetKeyValue(KVPType kvpType, string key, string value);

        Task<IEnumerable<IKVPValueEntry>> GetAllKeys(KVPType kvpType);
    }

    /// <summary>
    /// One key/value pair of an IKVPService.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface IKVPValueEntry
    {
        string Key { get; }

        string Value { get; }
    }
}
