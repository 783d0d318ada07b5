
/*
 * Manages web users through ASP.NET Core Identity's UserManager: listing, creating, editing and
 * deleting accounts, and changing passwords. Permissions are stored as user claims whose type and
 * value are both the permission's storage string. Every user returned to callers passes through
 * ConvertApplicationUserToDTO, which asks GetClaimsForUser for its permissions. A root user
 * therefore reports the full self-hosted permission set, while others report only stored claims
 * that match a known definition. Edits, password changes and deletions notify the event
 * broadcasting service by user name after the store call, and ConfigureClaims builds policies that
 * check for the same type/value pairs GiveClaim and GiveClaims write.
 */
using Microsoft.AspNetCore.Authorization;


using SharedWebAPI.Models;

using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using Seldevel.ExceptionManagement;
using SharedWebAPI.Services;
using SelfHostedWebAPI.Services;

namespace SelfHostedWebAPI.Identity
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class UserService
    {
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SelfHostedEventBroadcastingService _eventBroadcastingService;
        private readonly WebServerSettingsProvider _settingsProvider;

        /// <summary>
        /// Subset of claim definitions offered in self-hosted mode; GetClaims filters the full
        /// definition list against it, and root users are reported with exactly this set.
        /// </summary>
        private static readonly string[] _selfHostedValidPermissions = { WebClaimDefinition.TARGET_MANAGEMENT_CLAIM, WebClaimDefinition.SUMMARY_MANAGEMENT_CLAIM, WebClaimDefinition.USER_MANAGEMENT_CLAIM, WebClaimDefinition.SETTINGS_MANAGEMENT_CLAIM, WebClaimDefinition.ALERTS_MANAGEMENT_CLAIM, WebClaimDefinition.SESSIONS_MANAGEMENT_CLAIM, WebClaimDefinition.LIVESHARE_MANAGEMENT_CLAIM };

        public UserService(SelfHostedEventBroadcastingService eventBroadcastingService,
            UserManager<ApplicationUser> userManager,
            WebServerSettingsProvider provider)
        {
            _eventBroadcastingService = eventBroadcastingService;
            _settingsProvider = provider;
            _userManager = userManager;
        }

        public WebClaimDefinition[] GetClaims()
        {
            // Keeps the order of WebClaimDefinition.Definitions, not of this array; a definition
            // whose storage string is absent here is dropped.
            return WebClaimDefinition.Definitions.Where(c => _selfHostedValidPermissions.Contains(c.StorageString)).ToArray();
        }

        #region User Management

        private async Task<UserDTO> ConvertApplicationUserToDTO(ApplicationUser user)
        {
            UserDTO dto = new UserDTO();

            dto.Id = await _userManager.GetUserIdAsync(user);
            dto.EmailAddress = user.Email;

            var userClaims = await GetClaimsForUser(user);
            // Roles carry storage strings, the same strings CreateUser and EditUser accept back
            // through UserDTO.Roles.
            dto.Roles = userClaims.Select(c => c.StorageString).ToArray();

            dto.IsRoot = user.IsRoot;

            return dto;
        }

        public async Task<UserDTO[]> GetUsers(string userNameFilter = "")
        {
            IQueryable<ApplicationUser> usersQuery = _userManager.Users;

            // A null or empty filter returns every stored user; otherwise UserName must contain
            // the filter, so "adm" matches "admin@x".
            List<ApplicationUser> list = usersQuery.Where(user => string.IsNullOrEmpty(userNameFilter) || user.UserName.Contains(userNameFilter)).ToList();

            // The root account comes from server settings rather than the identity store, so an
            // in-memory user built from the configured username is appended to every result, even
            // when the filter would exclude it; its IsRoot flag makes GetClaimsForUser return all
            // self-hosted permissions.
            ApplicationUser rootUser = new ApplicationUser();
            rootUser.UserName = _settingsProvider.Settings.Username;
            rootUser.Email = _settingsProvider.Settings.Username;
            rootUser.IsRoot = true;
            rootUser.SecurityStamp = Guid.NewGuid().ToString();

            list.Add(rootUser);

            UserDTO[] dtos = new UserDTO[list.Count];
            // Conversions are awaited one at a time, so DTO order matches list order, with root
            // last.
            for (int i = 0; i < list.Count; i++)
                dtos[i] = await ConvertApplicationUserToDTO(list[i]);
            return dtos;
        }

        public async Task<UserDTO> GetUser(string id)
        {
            ApplicationUser user = await _userManager.FindByIdAsync(id);

            return await ConvertApplicationUserToDTO(user);
        }

        public async Task<UserDTO> CreateUser(UserDTO user, string password)
        {
            ApplicationUser entity = new ApplicationUser();
            entity.UserName = user.EmailAddress;
            entity.Email = user.EmailAddress;
            entity.SecurityStamp = Guid.NewGuid().ToString();
            entity.EmailConfirmed = true;
            entity.LockoutEnabled = false;

            IdentityResult identityResult;

            // A null or empty password creates an account with no password set.
            if (!string.IsNullOrEmpty(password))
            {
                identityResult = await _userManager.CreateAsync(entity, password);
            }
            else
            {
                identityResult = await _userManager.CreateAsync(entity);
            }

            if (!identityResult.Succeeded)
            {
                // Only the first Identity error is surfaced, and because this throws before
                // GiveClaims, a failed create stores no claims.
                throw new Exception(identityResult.Errors.First().Description);
            }

            await GiveClaims(entity, user.Roles);

            return await ConvertApplicationUserToDTO(entity);
        }

        public async Task<bool> ChangePassword(string id, string newPassword)
        {
            ApplicationUser editedUser = await _userManager.FindByIdAsync(id);
            if (editedUser == null)
                throw new NotFoundException($"User with Id '{id}' could not be found.");

            // Every registered password validator runs up front so a rejected password stops the
            // change before the old password is removed; otherwise a failing AddPasswordAsync
            // could leave the user with no password at all.
            foreach (var validator in _userManager.PasswordValidators)
            {
                var validationResult = await validator.ValidateAsync(_userManager, editedUser, newPassword);
                if (!validationResult.Succeeded)
                    throw new Exception(validationResult.Errors.First().Description);
            }

            // Remove then add is needed because AddPasswordAsync fails for a user that already has
            // a password.
            var removePasswordResult = await _userManager.RemovePasswordAsync(editedUser);
            if (!removePasswordResult.Succeeded)
            {
                throw new Exception(removePasswordResult.Errors.First().Description);
            }

            var addPasswordResult = await _userManager.AddPasswordAsync(editedUser, newPassword);

            if (addPasswordResult.Succeeded)
            {
                SignalUserUpdated(editedUser);
                return true;
            }

            throw new Exception(addPasswordResult.Errors.First().Description);
        }

        public async Task<UserDTO> EditUser(string id, UserDTO editedUser)
        {
            // The route id and the body id must agree, so the body cannot redirect the edit to
            // another user.
            if (id != editedUser.Id)
                throw new System.ApplicationException("User Id and Edited User Id do not match.");

            ApplicationUser user = await _userManager.FindByIdAsync(id);
            if (user == null)
                throw new NotFoundException($"User with Id '{id}' could not be found.");

            // Only permissions change here; the email and other fields in editedUser are not
            // applied.
            await UpdateUserClaims(user, editedUser.Roles);

            SignalUserUpdated(user);

            return await ConvertApplicationUserToDTO(user);
        }

        private async Task UpdateUserClaims(ApplicationUser user, IEnumerable<string> requestedClaims)
        {
            // Replaces rather than merges: all current claims are removed, then the requested set
            // is added, so an empty Roles list leaves the user with no permissions.
            IList<Claim> existingClaims = await _userManager.GetClaimsAsync(user);

            await _userManager.RemoveClaimsAsync(user, existingClaims);

            await GiveClaims(user, requestedClaims);
        }

        public async Task DeleteUser(string id)
        {
            ApplicationUser user = await _userManager.FindByIdAsync(id);
            if (user == null)
                throw new NotFoundException($"User with Id '{id}' could not be found.");

            await _userManager.DeleteAsync(user);

            // The broadcast uses the in-memory user after deletion, since only its UserName is
            // needed.
            SignalUserUpdated(user);
        }

        public Task DeleteUser(UserDTO dto)
        {
            return DeleteUser(dto.Id);
        }

        #endregion //User Management

        public async Task SendActivationLink(string email)
        {
            await _userManager.FindByEmailAsync(email);
        }

        #region Claims
        public Action<AuthorizationOptions> ConfigureClaims()
        {
            return (opt) =>
            {
                WebClaimDefinition[] allClaims = WebClaimDefinition.Definitions;

                foreach (WebClaimDefinition claim in allClaims)
                {
                    // Each policy is named by the storage string and passes only when the
                    // principal holds a claim whose type and value both equal it, matching how
                    // GiveClaim and GiveClaims store claims.
                    opt.AddPolicy(claim.StorageString, pol => pol.RequireAssertion(context => context.User.HasClaim(claim.StorageString, claim.StorageString)));
                }
            };
        }

        public async Task<bool> DoesUserHaveClaim(ApplicationUser user, string claim)
        {
            IList<Claim> userClaims= null;

            if (user != null)
                userClaims = await _userManager.GetClaimsAsync(user);

            // A null user yields false; otherwise only the claim type is compared and the value is
            // ignored.
            return userClaims?.Any(c => c.Type == claim) ?? false;
        }

        public Task GiveClaim(ApplicationUser user, string claimType)
        {
            return _userManager.AddClaimAsync(user, new Claim(claimType, claimType));
        }

        private Task GiveClaims(ApplicationUser user, IEnumerable<string> claims)
        {
            // Each string becomes a claim with identical type and value, so a storage string S is
            // stored as Claim(S, S).
            return _userManager.AddClaimsAsync(user, claims.Select(c => new Claim(c, c)));
        }

        private Task RemoveClaim(ApplicationUser user, string claimType)
        {
            return _userManager.RemoveClaimAsync(user, new Claim(claimType, claimType));
        }

        public async Task<WebClaimDefinition[]> GetClaimsForUser(ApplicationUser user)
        {
            IList<Claim> userClaims;
            // Root users get the self-hosted permission list without a store lookup, which the
            // root built in GetUsers relies on because it is not in the store.
            if (user.IsRoot)
            {
                return GetClaims();
            }
            else
            {
                userClaims = await _userManager.GetClaimsAsync(user);
            }

            // Stored claims with no matching definition are dropped, and results follow definition
            // order.
            return WebClaimDefinition.Definitions
                .Where(cd => userClaims.Any(c => c.Type == cd.StorageString))
                .ToArray();
        }

        private void SignalUserUpdated(ApplicationUser user)
        {
            // Listeners receive only the user name, not what changed.
            _eventBroadcastingService.UserUpdated(user.UserName);
        }

        #endregion //Claims
    }
}
