using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Services;

namespace SharedWebAPI.Hubs
{
    /// <summary>
    /// The web interface's hub (/mainHub): a client registers for the groups of the targets, summaries and comments it
    /// shows and gets their pushes (SignalRRegistrationConstants); the pushes for everyone and for its user come unasked.
    /// </summary>
    [Authorize]
    [Obfuscation(ApplyToMembers = true)]
    public class SharedSignalRHub : Hub
    {
        private readonly ISignalRRegistrationService _registrationService;
        private readonly IAccountService _accountService;

        public SharedSignalRHub(ISignalRRegistrationService registrationService, IAccountService accountService)
        {
            _registrationService = registrationService;
            _accountService = accountService;
        }

        public override async Task OnConnectedAsync()
        {
            await _accountService.UseHubContext(Context);
            await base.OnConnectedAsync();
        }

        public Task Register(string groupName)
        {
            return _registrationService.Register(Context, Groups, groupName);
        }

        public Task Unregister(string groupName)
        {
            return _registrationService.Unregister(Context, Groups, groupName);
        }
    }
}
