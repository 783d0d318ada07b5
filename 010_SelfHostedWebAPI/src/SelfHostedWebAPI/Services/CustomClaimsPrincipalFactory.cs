/*
 * Builds the claims identity for a signed-in user. A root user gets one claim for each web claim
 * definition on a RootUserIdentity, and the base factory is skipped. Any other user gets the
 * standard Identity claims produced by the base UserClaimsPrincipalFactory.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using SharedWebAPI.Models;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Strings;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
	internal class RootUserIdentity : IIdentity
	{
		public string AuthenticationType => StringDecoder.GetString014();

        public string Name => StringDecoder.GetString015();

        public bool IsAuthenticated { get; set; } = false;
    }
    
	[Obfuscation(ApplyToMembers = true)]
	public class CustomClaimsPrincipalFactory : UserClaimsPrincipalFactory<ApplicationUser>
	{
		public CustomClaimsPrincipalFactory
			(UserManager<ApplicationUser> userManager,
			IOptions<IdentityOptions> optionsAccessor)
				: base(userManager, optionsAccessor)
		{
		}

		protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
		{
			if (user.IsRoot)
			{
#pragma warning disable CA1305 // Specify IFormatProvider
				// The storage string serves as both claim type and value, so a definition with
				// storage string "X" yields Claim("X", "X").
				var rootClaims = WebClaimDefinition.Definitions.Select(c => new Claim(c.StorageString, c.StorageString));
#pragma warning restore CA1305 // Specify IFormatProvider
                // The name and authentication type come from the RootUserIdentity, not from the
                // ApplicationUser record.
                var identity = new ClaimsIdentity(new RootUserIdentity(), rootClaims);
				return identity;
			}
			else
			{
                var identity = await base.GenerateClaimsAsync(user);

                return identity;
            } 
		}
	}
}
