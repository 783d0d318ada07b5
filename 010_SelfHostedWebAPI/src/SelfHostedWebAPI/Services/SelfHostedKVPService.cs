using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI;
using SharedWebAPI.Data;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// The key/value pairs of api/kvp, kept in the web interface's database per KVPType.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SelfHostedKVPService : IKVPService
    {
        private readonly WebInterfaceContext _dbContext;

        public SelfHostedKVPService(WebInterfaceContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<string> GetKeyValue(KVPType kvpType, string key) => (await _dbContext.KVPValues.FindAsync(kvpType, key))?.Value;

        public async Task<bool> SetKeyValue(KVPType kvpType, string key, string value)
        {
            var entry = await _dbContext.KVPValues.FindAsync(kvpType, key);
            if (entry == null)
            {
                await _dbContext.KVPValues.AddAsync(new KVPValueEntry { KVPType = kvpType, Key = key, Value = value });
            }
            else
            {
                entry.Value = value;
            }
            await _dbContext.SaveChangesAsync();
            return true;
        }

        public async Task<IEnumerable<IKVPValueEntry>> GetAllKeys(KVPType kvpType) => await _dbContext.KVPValues.Where(entry => entry.KVPType == kvpType).ToListAsync();
    }
}
