using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// The web interface's log-in, log-out, current user, password and two-factor calls (IAccountService).
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/account")]
    [Obfuscation(ApplyToMembers = true)]
    public class AccountController : ControllerBase
    {
        private readonly IAccountService _accountService;

        public AccountController(IAccountService accountService)
        {
            _accountService = accountService;
        }

        [AllowAnonymous]
        [HttpPost("login")]
        public Task<ServiceUser> Login([FromBody] LoginModel model)
        {
            return _accountService.Login(model);
        }

        [HttpPost("logout")]
        public Task<bool> Logout()
        {
            return _accountService.Logout();
        }

        [HttpGet("currentuser")]
        public Task<ServiceUser> GetCurrentUser()
        {
            return _accountService.GetCurrentUser();
        }

        [HttpPost("changepassword")]
        public Task<bool> ChangePassword([FromQuery] string currentPassword, [FromQuery] string newPassword)
        {
            return _accountService.ChangePassword(currentPassword, newPassword);
        }

        [HttpGet("twofactor")]
        public Task<bool> IsTwoFactorEnabled()
        {
            return _accountService.IsTwoFactorEnabled();
        }

        [HttpGet("twofactor/enrollment")]
        public Task<TwoFactorEnrollment> GetTwoFactorEnrollmentInformation()
        {
            return _accountService.GetTwoFactorEnrollmentInformation();
        }

        [HttpPost("twofactor/verify")]
        public Task<TwoFactorVerification> UseVerificationForTwoFactorEnrollment([FromQuery] string code)
        {
            return _accountService.UseVerificationForTwoFactorEnrollment(code);
        }

        [HttpDelete("twofactor")]
        public Task DisableTwoFactorAuthentication()
        {
            return _accountService.DisableTwoFactorAuthentication();
        }
    }
}
