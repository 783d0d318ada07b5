using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Identity;
using SharedWebAPI.Models;
using Strings;

namespace SharedWebAPI.Services
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	public class LiveShareAuthenticationOptions : AuthenticationSchemeOptions
	{
		public LiveShareAuthenticationOptions()
		{

		}
	}

	[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	class LiveShareIdentity : IIdentity
	{
		// has the credentials of this identity been validated/confirmed?
		private bool _IsAuthenticated = false;

		// The authentication type that was used in this case: LiveShare
		public string AuthenticationType { get => StringDecoder.GetString000(); }

		// name of the authenticated user; in this case: LiveShare
		public string Name { get => nameof(_Strings.LiveShare); }

		// has the credentials of this identity been validated/confirmed?
		public bool IsAuthenticated { get => _IsAuthenticated; set => _IsAuthenticated = value; }
	}

    /// <summary>
    /// A LiveShare user is the equivalent of a user with read-only access rights
    ///     The ability to participate in a livesharing doesn't mean that the user
    ///     has any authority to create its own content and make modifications.
    ///		The user just has the ability to view content associated with a specific
    ///		LiveShare link (giving them a very restricted set of claims)
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	public class SelfHostedLiveShareAuthenticationHandler : AuthenticationHandler<LiveShareAuthenticationOptions>
	{
		private readonly WebInterfaceContext _dbContext;
		private readonly IUserClaimsPrincipalFactory<ApplicationUser> _claimsPrincipalFactory;
        private readonly IHttpContextAccessor _contextAccessor;

        public SelfHostedLiveShareAuthenticationHandler(
			IOptionsMonitor<LiveShareAuthenticationOptions> options,
			ILoggerFactory logger,
			UrlEncoder encoder,
			ISystemClock clock,
			WebInterfaceContext dbContext,
			IUserClaimsPrincipalFactory<ApplicationUser> claimsPrincipalFactory,
			IHttpContextAccessor contextAccessor
			)
			: base(options, logger, encoder, clock)
		{
			_dbContext = dbContext;
            _contextAccessor = contextAccessor;
            _claimsPrincipalFactory = claimsPrincipalFactory;
		}

        public async Task<LiveShareLink> GetCookieLiveShareLinkAsync()
        {
            // if the request presents a cookie, then we try to create a liveshare 
            // identity from the liveshare information in the cookie.
            // this provides the ability for a page to reload (i.e. modifying a document, 
            // the document reloads) but to still maintain access to the LiveShare they created.
            IRequestCookieCollection readCookie = _contextAccessor.HttpContext.Request.Cookies;
            // An empty cookie value is handled the same as no cookie at all, so both end with a
            // null link.
            if (!string.IsNullOrEmpty(readCookie[nameof(_Strings.LiveShareCookie)]))
            {
                // the cookie value is ShareID/ShareIDPW format
                string[] cookieParts = readCookie[nameof(_Strings.LiveShareCookie)].Split('/');
                // The ID and password are split on '/', so "abc/xyz" gives two parts. A value
                // containing an extra '/' gives three or more parts and never matches.
                if (cookieParts.Length == 2)
                {
                    string liveShareID = cookieParts[0];
                    string liveSharePW = cookieParts[1];

                    // A link matches only if it has the same ID and password, is active, and
                    // either has no expiration date or one not yet past in UTC. An expiration
                    // equal to the current moment still counts as valid.
                    return await _dbContext.LiveShareLinks.AsAsyncEnumerable().FirstOrDefaultAsync(
                        l => l.ShareId == liveShareID 
                            && l.SecurePW == liveSharePW 
                            && l.Active
                            && (l.ExpirationDate == null 
                                || ((DateTime)l.ExpirationDate).ToUniversalTime() >= DateTime.UtcNow));
                }


            }

            // A null result covers a missing cookie, a malformed cookie and a cookie that matches
            // no usable link.
            return null;

        }

        /// <summary>
        /// There are three outcomes. A valid link gives success, a cookie that matches nothing
        /// gives a failure, and no cookie gives no result, so other schemes can still try.
        /// </summary>
        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            IRequestCookieCollection readCookie = _contextAccessor.HttpContext.Request.Cookies;

			LiveShareLink liveShareLink = await GetCookieLiveShareLinkAsync();
			if (liveShareLink != null)
			{
				// The only claim is the link's SummaryID, which limits this principal to the
				// content of that one summary.
				ClaimsIdentity identity = new ClaimsIdentity(new LiveShareIdentity(), new Claim[] {
					new Claim(nameof(_Strings.SummaryID), liveShareLink.SummaryID) });

				// The ticket scheme uses the same string as LiveShareIdentity.AuthenticationType,
				// so the two stay consistent.
				AuthenticationTicket ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), new AuthenticationProperties(), StringDecoder.GetString000());

				return AuthenticateResult.Success(ticket);
			}
			else
			{
                // This repeats the cookie check so a bad cookie can be reported as a failure
                // instead of being treated as if no credentials were sent.
                if(!string.IsNullOrEmpty(readCookie[nameof(_Strings.LiveShareCookie)]))
                    return AuthenticateResult.Fail("Invalid Credentials");
                else
					return AuthenticateResult.NoResult();
			}

        }
	}


    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class NoAuthenticationOptions : AuthenticationSchemeOptions
	{
		public NoAuthenticationOptions()
		{

		}
	}


    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    class NoIdentity : IIdentity
	{
		// has the credentials of this identity been validated/confirmed?
		private bool _IsAuthenticated = false;

		// The authentication type that was used in this case: None
		public string AuthenticationType { get => StringDecoder.GetString001(); }

		// name of the authenticated user; in this case: None
		public string Name { get => nameof(_Strings.None); }

		// has the credentials of this identity been validated/confirmed?
		public bool IsAuthenticated { get => _IsAuthenticated; set => _IsAuthenticated = value; }
	}

    
    /// <summary>
    /// No authentication means that we use the anonymous user
    /// as the authenticated user (Anonymous ~ Everyone).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class SelfHostedNoAuthenticationHandler : AuthenticationHandler<NoAuthenticationOptions>
	{
		private readonly WebInterfaceContext _dbContext;
		private readonly IUserClaimsPrincipalFactory<ApplicationUser> _claimsPrincipalFactory;
		private readonly IHttpContextAccessor _contextAccessor;


		public SelfHostedNoAuthenticationHandler(
			IOptionsMonitor<NoAuthenticationOptions> options,
			ILoggerFactory logger,
			UrlEncoder encoder,
			ISystemClock clock,
			WebInterfaceContext dbContext,
			IUserClaimsPrincipalFactory<ApplicationUser> claimsPrincipalFactory,
			IHttpContextAccessor contextAccessor
			)
			: base(options, logger, encoder, clock)
		{
			_dbContext = dbContext;
			_contextAccessor = contextAccessor;
			_claimsPrincipalFactory = claimsPrincipalFactory;
		}

		/// <summary>
		/// Every request succeeds here, and no cookie, header or database lookup is consulted.
		/// </summary>
		protected override Task<AuthenticateResult> HandleAuthenticateAsync()
		{
			// One claim is created per WebClaimDefinition, each with the value Anonymous and the
			// value type LiveShare.
			ClaimsIdentity identity = new ClaimsIdentity(new NoIdentity(), 
				WebClaimDefinition.Definitions.Select(
					c => new Claim(c.StorageString, nameof(_Strings.Anonymous), nameof(_Strings.LiveShare))));

			// The ticket scheme uses the same string as NoIdentity.AuthenticationType.
			AuthenticationTicket ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), new AuthenticationProperties(), StringDecoder.GetString001());

			return Task.FromResult(AuthenticateResult.Success(ticket));
		}
	}
	
}
