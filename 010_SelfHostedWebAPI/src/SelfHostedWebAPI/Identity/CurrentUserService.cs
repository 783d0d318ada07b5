using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SharedWebAPI.Models;
using Strings;

namespace SelfHostedWebAPI.Identity {
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CurrentUserService {
        private readonly UserService _userService;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SharedWebAPI.Services.WebServerSettingsProvider _settingsProvider;
        private readonly ILogger<CurrentUserService> _logger;
        private ClaimsPrincipal _principal => _httpContextAccessor.HttpContext?.User;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public CurrentUserService(IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor) {
            _userService = serviceProvider.GetService<UserService>(); 
            _userManager = serviceProvider.GetService<UserManager<ApplicationUser>>(); 
            _settingsProvider = serviceProvider.GetService<SharedWebAPI.Services.WebServerSettingsProvider>(); 
            _logger = serviceProvider.GetService<ILogger<CurrentUserService>>();
            _httpContextAccessor = httpContextAccessor;
        }      

        private async Task<ApplicationUser> GetUser() {
            if (_principal == null) {
                throw new Exception(StringDecoder.GetString135());
            }

            string authType = _principal.Identity.AuthenticationType;
            if (authType == StringDecoder.GetString014() || !_settingsProvider.Settings.Authenticate) {
                return new ApplicationUser() {
                    IsRoot = true,
                };
            }

            if (authType == StringDecoder.GetString000()) {
                return new ApplicationUser() {
                    IsLiveShare = true,
                };
            }

            ApplicationUser appUser = await _userManager.GetUserAsync(_principal);
            return appUser;
        }

        public async Task<bool> ChangePassword(string currentPassword, string newPassword) {
            ApplicationUser user = await GetUser();
            if (user.IsRoot) { throw new Exception(StringDecoder.GetString136()); }

            var changePasswordResult = await _userManager.ChangePasswordAsync(user, currentPassword, newPassword);
            if (!changePasswordResult.Succeeded) { throw new Exception(changePasswordResult.Errors.First().Description); }
            return true;
        }     

        public async Task<bool> HasSummaryManagementClaim() {
            var user = await GetUser();
            if (user == null || user.IsLiveShare) {
                return false;
            }

            return user.IsRoot || await _userService.DoesUserHaveClaim(user, StringDecoder.GetString018());
        }
        
        public async Task<bool> HasAllTargetsManagement() {
            var user = await GetUser();
            if (user == null || user.IsLiveShare) {
                return false;
            }

            return user.IsRoot || await _userService.DoesUserHaveClaim(user, StringDecoder.GetString137());
        }   
        
        public async Task<bool> HasTargetManagement() {
            var user = await GetUser();
            if (user == null || user.IsLiveShare) {
                return false;
            }

            return user.IsRoot || await _userService.DoesUserHaveClaim(user, StringDecoder.GetString017());
        }         

        public async Task<bool> HasUserManagement() {
            var user = await GetUser();
            if (user == null || user.IsLiveShare) {
                return false;
            }

            return user.IsRoot || await _userService.DoesUserHaveClaim(user, StringDecoder.GetString054());
        }
    }
}
