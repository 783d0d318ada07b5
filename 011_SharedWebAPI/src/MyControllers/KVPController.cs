/*
 * Exposes key-value storage over HTTP under api/kvp by handing each request straight to the
 * injected IKVPService and returning its result unchanged; the controller keeps no state beyond
 * that service.
 */
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Data;
using Microsoft.EntityFrameworkCore;

namespace SharedWebAPI.MyControllers
{
    [Route("api/kvp")]
    public class KVPController : Controller
    {
        private readonly IKVPService _kvpService;

        public KVPController(IKVPService kvpService)
        {
            this._kvpService = kvpService;
        }

        [HttpGet("get")]
        public async Task<string> GetValue(KVPType kvpType, string key)
        {
            return await _kvpService.GetKeyValue(kvpType, key);
        }

        /// <summary>
        /// Has no route attribute of its own and takes no input: it always reads the Account entry
        /// stored under Statics.GoogleBackupPass.
        /// </summary>
        public async Task<string> GetValue()
        {
            return await _kvpService.GetKeyValue(KVPType.Account, Statics.GoogleBackupPass);
        }

        [HttpPut("set")]
        public async Task<bool> PutValue(KVPType kvpType, string key, string value)
        {
            return await _kvpService.SetKeyValue(kvpType, key, value);
        }

        /// <summary>
        /// Returns every entry the service reports for the given kvpType.
        /// </summary>
        [HttpGet("list")]
        public async Task<IEnumerable<IKVPValueEntry>> ListValue(KVPType kvpType)
        {
            return await _kvpService.GetAllKeys(kvpType);
        }
    }
}
