/*
 * Exposes session-list operations as an HTTP API under the "SessionManagement" authorization
 * policy. Each action hands its work to the injected IWebDataService. Open and delete wrap the
 * posted IDs in a SessionListCommand of type Load or Delete, and a third endpoint forwards a
 * command the client built itself.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Reflection;
using System.Threading.Tasks;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// The policy guards every action, and the route resolves to api/Sessions.
    /// </summary>
    [Authorize("SessionManagement")]
    [Route("api/[controller]")]
    [Obfuscation(ApplyToMembers = true)]
    public class SessionsController : ControllerBase
    {
        private readonly IWebDataService _dataService;

        public SessionsController(IWebDataService dataService)
        {
            _dataService = dataService;
        }

        [HttpGet]
        public async Task<WebSessionSnapshot[]> GetSessionsList()
        {
            return await _dataService.GetSessionsList(null);
        }

        /// <summary>
        /// Plain PATCH api/Sessions reaches this action, because the other PATCH needs its
        /// "PerformSessionListCommand" suffix.
        /// </summary>
        [HttpPatch]
        public async Task<bool> OpenSessions([FromBody] string[] sessionIDs)
        {
            await _dataService.PerformSessionListCommand(
                new SessionListCommand
                {
                    Type = SessionListCommandType.Load,
                    IDs = sessionIDs
                }
            );

            // True comes back only after the awaited command completes; a service exception
            // propagates instead.
            return true;
        }

        [HttpDelete]
        public async Task<bool> DeleteSessions([FromBody] string[] sessionIDs)
        {
            await _dataService.PerformSessionListCommand(
                new SessionListCommand
                {
                    Type = SessionListCommandType.Delete,
                    IDs = sessionIDs
                }
            );

            return true;
        }

        /// <summary>
        /// The client sets Type and IDs itself, so any SessionListCommandType is forwarded
        /// unchanged.
        /// </summary>
        [HttpPatch("PerformSessionListCommand")]
        public async Task<bool> PerformSessionListCommand([FromBody] SessionListCommand command)
        {
            await _dataService.PerformSessionListCommand(command);

            return true;
        }
    }
}
