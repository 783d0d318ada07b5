using System.Reflection;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI.Data;
using SharedWebAPI.Services;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// One key/value pair of the web interface's database, under its KVPType (api/kvp).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [PrimaryKey(nameof(KVPType), nameof(Key))]
    public class KVPValueEntry : IKVPValueEntry
    {
        public KVPType KVPType { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
