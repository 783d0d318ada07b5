using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Strings;

namespace Hosting {
    public class SessionAwareAuthorizationService : IAuthorizationService {
        private readonly DefaultAuthorizationService _service;

        public SessionAwareAuthorizationService(DefaultAuthorizationService service) {
            _service = service;
        }

        public async Task<AuthorizationResult> AuthorizeAsync(
            System.Security.Claims.ClaimsPrincipal user,
            object resource,
            System.Collections.Generic.IEnumerable<IAuthorizationRequirement> requirements) {

            if (user.Identity != null &&
                (user.Identity.AuthenticationType == StringDecoder.GetString014()
                || user.Identity.AuthenticationType == StringDecoder.GetString000()
                || user.Identity.AuthenticationType == StringDecoder.GetString001())
            ) {
                // Second chance for root, live share and anonymous
                return AuthorizationResult.Success();
            }

            return await _service.AuthorizeAsync(user, resource, requirements);
        }

        public async Task<AuthorizationResult> AuthorizeAsync(System.Security.Claims.ClaimsPrincipal user, object resource, string policyName) {
            if (user.Identity?.AuthenticationType == StringDecoder.GetString014()) {
                // Second chance for root
                return AuthorizationResult.Success();
            }

            return await _service.AuthorizeAsync(user, resource, policyName);
        }
    }

    public class UserNameIdProvider : IUserIdProvider {
        public string GetUserId(HubConnectionContext connection) => connection?.User?.Identity?.Name;
    }
}
