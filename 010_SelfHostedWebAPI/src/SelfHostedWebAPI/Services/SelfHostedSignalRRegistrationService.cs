using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Puts a hub connection into the SignalR group it names, and takes it out.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SelfHostedSignalRRegistrationService : ISignalRRegistrationService
    {
        public Task Register(HubCallerContext context, IGroupManager groups, string groupName)
        {
            return groups.AddToGroupAsync(context.ConnectionId, groupName);
        }

        public Task Unregister(HubCallerContext context, IGroupManager groups, string groupName)
        {
            return groups.RemoveFromGroupAsync(context.ConnectionId, groupName);
        }
    }
}
