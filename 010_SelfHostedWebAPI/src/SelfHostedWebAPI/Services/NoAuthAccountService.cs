/*
 * Account service for running with no login. Login and current-user calls both return a fixed
 * NO_USER_REQUIRED user that carries every web claim. Logout always reports success and hub
 * context use does nothing. Password and two-factor operations throw NotSupportedException.
 */
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
	public class NoAuthAccountService : IAccountService
	{
		private readonly SelfHostedDataService _hostedDataService = null;

		public NoAuthAccountService(SelfHostedDataService hostedDataService)
		{
			_hostedDataService = hostedDataService;
		}

		public ServiceUser GetNoUserRequiredUser()
		{
			var user = new ServiceUser();
			user.Username = "NO_USER_REQUIRED";
			user.IsLiveshare = false;
			user.IsUser = false;
			// Select is deferred, so the claim strings are produced from the definitions only when
			// Claims is enumerated.
			user.Claims = WebClaimDefinition.Definitions.Select(c => c.StorageString);
			// The license is read from the data service on every call, so a license change shows
			// up on the next login or current-user query.
			user.LicenseMode = _hostedDataService.GetLicense().EffectiveMode;

			return user;
		}

		public Task<ServiceUser> Login(LoginModel model)
		{
			return Task.FromResult(GetNoUserRequiredUser());
		}

		public Task<bool> Logout()
		{
			return Task.FromResult(true);
		}

		public Task<ServiceUser> GetCurrentUser()
		{
			return Task.FromResult(GetNoUserRequiredUser());
		}

		public Task<bool> ChangePassword(string currentPassword, string newPassword)
		{
			// Throws rather than returning a faulted task, so the exception reaches the caller at
			// the call itself, not when the task is awaited.
			throw new NotSupportedException();
		}

		public Task UseHubContext(HubCallerContext context)
		{
			return Task.CompletedTask;
		}

        public Task DisableTwoFactorAuthentication()
        {
            throw new NotSupportedException();
        }

        public Task<TwoFactorVerification> UseVerificationForTwoFactorEnrollment(string code)
        {
            throw new NotSupportedException();
        }

        public Task<TwoFactorEnrollment> GetTwoFactorEnrollmentInformation()
        {
            throw new NotSupportedException();
        }

        public Task<bool> IsTwoFactorEnabled()
        {
            throw new NotSupportedException();
        }
    }
}
