using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Models;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// Log-in, log-out, the current user, password change and two-factor authentication of the web interface's user
    /// (SelfHostedAccountService; NoAuthAccountService when the server asks for no log-in).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface IAccountService
    {
        Task<ServiceUser> Login(LoginModel model);

        Task<bool> Logout();

        Task<ServiceUser> GetCurrentUser();

        Task<bool> ChangePassword(string currentPassword, string newPassword);

        Task UseHubContext(HubCallerContext context);

        Task DisableTwoFactorAuthentication();

        Task<TwoFactorVerification> UseVerificationForTwoFactorEnrollment(string code);

        Task<TwoFactorEnrollment> GetTwoFactorEnrollmentInformation();

        Task<bool> IsTwoFactorEnabled();
    }
}
