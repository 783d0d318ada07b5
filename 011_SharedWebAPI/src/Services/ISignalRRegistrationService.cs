using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// Adds a hub connection to the group of a target, a summary or a target's comments, whose pushes it then gets
    /// (SignalRRegistrationConstants), and takes it out again.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface ISignalRRegistrationService
    {
        Task Register(HubCallerContext context, IGroupManager groups, string groupName);

        Task Unregister(HubCallerContext context, IGroupManager groups, string groupName);
    }
}
