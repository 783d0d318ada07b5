/*
 * Extends the EF Core Identity user store with one extra root account whose name and password come
 * from the web server settings rather than the database. Name lookups check the settings first and
 * build a root user on the fly; any other name falls through to the base store. For a user flagged
 * as root, the overrides report zero failed logins, no two-factor and every defined web claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Identity {
   [Obfuscation(ApplyToMembers = true)]
   public class CustomUserStoreWithEFCore : UserStore<ApplicationUser> {
      /// <summary>
      /// Used to resolve the settings provider and UserManager on each call instead of taking them
      /// in the constructor.
      /// </summary>
      private readonly IServiceProvider _serviceProvider;

      public CustomUserStoreWithEFCore(WebInterfaceContext context, IServiceProvider serviceProvider, IdentityErrorDescriber describer = null) :
         base(context, describer) {
         _serviceProvider = serviceProvider;
      }

      /// <summary>
      /// Returns a new, unsaved root user when the name matches the settings username ignoring
      /// case, e.g. "ADMIN" matches "admin"; each call gets a fresh random security stamp.
      /// </summary>
      private ApplicationUser GetRootUserIfMatches(string normalizedUserName) {
         var settings = _serviceProvider.GetRequiredService<WebServerSettingsProvider>().Settings;
         if (string.Compare(settings.Username, normalizedUserName, StringComparison.OrdinalIgnoreCase) == 0) {
            return new ApplicationUser {
               UserName = settings.Username,
               IsRoot = true,
               SecurityStamp = Guid.NewGuid().ToString()
            };
         }

         return null;
      }

      public override async Task<ApplicationUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken = new CancellationToken()) {
         var rootUser = GetRootUserIfMatches(normalizedUserName);
         return rootUser ?? await base.FindByNameAsync(normalizedUserName, cancellationToken);
      }

      public override async Task<int> GetAccessFailedCountAsync(ApplicationUser user, CancellationToken cancellationToken = new CancellationToken()) {
         return user.IsRoot ? 0 : await base.GetAccessFailedCountAsync(user, cancellationToken);
      }

      public override async Task<IList<Claim>> GetClaimsAsync(ApplicationUser user, CancellationToken cancellationToken = new CancellationToken()) {
         // Root gets one claim per definition, with the storage string used as both claim type and
         // value.
         return user.IsRoot ? WebClaimDefinition.Definitions.Select(c => new Claim(c.StorageString, c.StorageString)).ToList() : await base.GetClaimsAsync(user, cancellationToken);
      }

      public override async Task<string> GetPasswordHashAsync(ApplicationUser user, CancellationToken cancellationToken = new CancellationToken()) {
         cancellationToken.ThrowIfCancellationRequested();
         if (user == null)
            throw new ArgumentNullException(nameof(user));
         var settings = _serviceProvider.GetRequiredService<WebServerSettingsProvider>().Settings;
         // The hash is recomputed from the plain settings password on each call, so changing the
         // settings changes the accepted password without touching the database.
         if (user.UserName == settings.Username)
            return _serviceProvider.GetRequiredService<UserManager<ApplicationUser>>().PasswordHasher.HashPassword(user, settings.Password);
         return await base.GetPasswordHashAsync(user, cancellationToken);
      }

      public override async Task<bool> GetTwoFactorEnabledAsync(ApplicationUser user, CancellationToken cancellationToken = new CancellationToken()) {
         return user.IsRoot ? false : await base.GetTwoFactorEnabledAsync(user, cancellationToken);
      }
   }
}
