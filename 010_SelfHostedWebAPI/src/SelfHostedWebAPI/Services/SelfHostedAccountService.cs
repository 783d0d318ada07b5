/*
 * Implements the account service for the self-hosted API on top of ASP.NET Core Identity. Login
 * checks the password, then signs the user in and builds a ServiceUser with claims and the license
 * mode. GetCurrentUser resolves the caller from the current HTTP context. It returns a stored
 * Identity user, a Liveshare visitor or the web server account, depending on how the request was
 * authenticated. Any other state ends in an UnauthorizedException.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using SharedWebAPI.Models;
using Microsoft.AspNetCore.SignalR;
using Seldevel.ExceptionManagement;
using Strings;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
	public class SelfHostedAccountService : IAccountService
	{
		private readonly SelfHostedPingServerService _selfHostedPingServerService;
		private readonly WebServerSettingsProvider _webServerSettingsProvider;
		private readonly UserManager<ApplicationUser> _userManager;
		private readonly SignInManager<ApplicationUser> _signInManager;
		private readonly UserService _userService;
		private readonly CurrentUserService _currentUserService;
		private readonly IHttpContextAccessor _httpContextAccessor;
		private readonly ILogger<SelfHostedAccountService> _logger;

		public SelfHostedAccountService(
			SelfHostedPingServerService selfHostedPingServerService,
			UserManager<ApplicationUser> userManager,
			SignInManager<ApplicationUser> signInManager,
			UserService userService,
			CurrentUserService currentUserService,
			IHttpContextAccessor httpContextAccessor,
			ILogger<SelfHostedAccountService> logger,
			WebServerSettingsProvider webServerSettingsProvider)
		{
			_selfHostedPingServerService = selfHostedPingServerService;
			_userManager = userManager;
			_signInManager = signInManager;
			_userService = userService;
			_currentUserService = currentUserService;
			_httpContextAccessor = httpContextAccessor;
			_logger = logger;
			_webServerSettingsProvider = webServerSettingsProvider;
		}

		public async Task<ServiceUser> Login(LoginModel model)
		{
			// An unknown username gets the same message as a wrong password, so the response does
			// not show which of the two failed.
			var user = await _userManager.FindByNameAsync(model.Username);
			if (user == null)
				throw new UnauthorizedException("username or password is invalid");

			// With lockoutOnFailure set, each failed check counts toward Identity's lockout. This
			// call only checks the password and issues no sign-in.
			var result =
				await _signInManager.CheckPasswordSignInAsync(user, model.Password, lockoutOnFailure: true);
			if (result.Succeeded)
			{
				_logger.LogInformation(1, $"User {user?.UserName} logged in. ({user?.UserName} " + "login successful)");
				// The sign-in happens only after the check succeeds. RememberMe is passed as the
				// persistence flag for the sign-in.
				await _signInManager.SignInAsync(user, model.RememberMe);
				return new ServiceUser
				{
					Username = user?.UserName,
					Claims = (await _userService.GetClaimsForUser(user)).Select(c => c.StorageString),
					IsUser = true,
					IsRoot = user.IsRoot,
					LicenseMode = _selfHostedPingServerService.GetLicense().EffectiveMode
				};
			}

			if (result.IsLockedOut)
			{
				_logger.LogWarning(2, $"Too many login attempts. Locking account.");
				throw new UnauthorizedException("account has been suspended");
			}

			// Reached for any other failed result, such as a sign-in that is not allowed or one
			// that needs two-factor, as well as a wrong password.
			throw new UnauthorizedException("username or password is invalid");
		}

		public async Task<bool> Logout()
		{
			await _signInManager.SignOutAsync();
			return true;
		}

		public Task<bool> ChangePassword(string currentPassword, string newPassword)
		{
			return _currentUserService.ChangePassword(currentPassword, newPassword);
		}

		public async Task<ServiceUser> GetCurrentUser()
		{
			var context = _httpContextAccessor.HttpContext;
			// Without an HttpContext or principal there is nothing to resolve, so this fails early
			// rather than failing on a null later.
			if (context?.User == null)
				throw new UnauthorizedException("user is not authenticated");

			// Returns null when the principal does not map to a stored Identity user. In that case
			// the authentication type picks one of the branches below.
			var user = await _userManager.GetUserAsync(context.User);
			if (user != null)
			{
				return new ServiceUser
				{
					Username = user.UserName ?? String.Empty,
					Claims = (await _userService.GetClaimsForUser(user)).Select(c => c.StorageString),
					IsUser = true,
					IsRoot = user.IsRoot,
					LicenseMode = _selfHostedPingServerService.GetLicense().EffectiveMode
				};
			}
			else if (context.User.Identity.AuthenticationType == StringDecoder.GetString000())
			{
				return new ServiceUser
				{
					Username = "Liveshare user",
					IsLiveshare = true,
					IsUser = false,
					LicenseMode = _selfHostedPingServerService.GetLicense().EffectiveMode,
					LiveShareType = LiveShareType.BasicAuth,
					Claims = Array.Empty<string>()
				};
			}
			else if (context.User.Identity.AuthenticationType == SharedWebAPI.Constants.WebServer.WebServerAuthenticationScheme)
			{
				return new ServiceUser
				{
					Username = _webServerSettingsProvider.Settings.Username,
					Claims = _userService.GetClaims().Select(c => c.StorageString),
					IsUser = true,
					IsRoot = true,
					LicenseMode = _selfHostedPingServerService.GetLicense().EffectiveMode
				};
			}

			throw new UnauthorizedException("invalid authentication scheme");
		}

		public Task UseHubContext(HubCallerContext context)
		{
			return Task.CompletedTask;
		}

		public Task DisableTwoFactorAuthentication()
		{
			throw new NotImplementedException();
		}

		public Task<TwoFactorVerification> UseVerificationForTwoFactorEnrollment(string code)
		{
			throw new NotImplementedException();
		}

		public Task<TwoFactorEnrollment> GetTwoFactorEnrollmentInformation()
		{
			throw new NotImplementedException();
		}

		public Task<bool> IsTwoFactorEnabled()
		{
			throw new NotImplementedException();
		}
	}
}
