/*
 * Guards requests whose path starts with the SignalR hub path. Such a request reaches the next
 * middleware only if it authenticates with the Identity application cookie scheme or, failing
 * that, with the Certes scheme; otherwise it is forbidden. Requests on any other path pass
 * straight through.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using System.Reflection;
using System.Threading.Tasks;

namespace SelfHostedWebAPI.Services
{
	[Obfuscation(ApplyToMembers = true)]
	public class CustomAuthorizationMiddleware
	{
		private readonly RequestDelegate _next;
		private readonly IAuthorizationPolicyProvider _policyProvider;
		private AuthorizationPolicy _authorizationPolicy = null;

		public CustomAuthorizationMiddleware(
			RequestDelegate next,
			IAuthorizationPolicyProvider policyProvider)
		{
			_next = next;
			_policyProvider = policyProvider;
		}

		/// <summary>
		/// ASP.NET Core resolves the extra IPolicyEvaluator parameter from the request services on
		/// each call.
		/// </summary>
		public async Task InvokeAsync(HttpContext httpContext, IPolicyEvaluator policyEvaluator)
		{
			if (httpContext.Request.Path.StartsWithSegments(new PathString($"/{Constants.SignalRHubPath}"), System.StringComparison.OrdinalIgnoreCase))
			{
				// The default policy is fetched on the first hub request and kept in the field for
				// later requests.
				if (_authorizationPolicy == null)
				{
					_authorizationPolicy = await _policyProvider.GetDefaultPolicyAsync();
				}

                var result1 = await httpContext.AuthenticateAsync(IdentityConstants.ApplicationScheme);
				if (result1.Succeeded)
				{
                    await _next(httpContext);
                    return;
				}

                // The Certes scheme is tried only after the cookie scheme fails, so a request with
                // a valid cookie never runs the Certes handler.
                var result2 = await httpContext.AuthenticateAsync(CertesClaimDefinition.CertesSchemeName);
				if (result2.Succeeded)
				{
                    await _next(httpContext);
                    return;
                }

                // There is no call to _next on this path, so the hub never sees the
                // unauthenticated request.
                await httpContext.ForbidAsync();
			}
			else
			{
                await _next(httpContext);
            }
		}
	}
}
