/*
 * Stores and manages live share links and their access history through an Entity Framework
 * context. Lookups by share id go through GetLink, which throws NotFoundException when no row
 * matches, so editing, deleting and reading history all fail the same way on an unknown id.
 * Creating a link fills in a generated id, a short password, the creation time and the current
 * user name before saving. BuildUrl later combines the request scheme and host with that id and
 * password, and request data comes from the HttpContext captured at construction.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Utils;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;
using Strings;

namespace SelfHostedWebAPI.Services
{

    [Obfuscation(ApplyToMembers = true)]
    public class SelfHostedLiveShareService : ILiveShareService
    {

        private readonly WebInterfaceContext _dbContext;
        private readonly HttpContext _httpContext;
        private readonly SelfHostedAccountService _accountService;

        public SelfHostedLiveShareService(WebInterfaceContext dbContext, IHttpContextAccessor httpContextAccessor, SelfHostedAccountService accountService)
        {
            _dbContext = dbContext;
            // The context is read once here and kept for the service's lifetime; CreateLink
            // tolerates a null context, while AddLinkHistory and BuildUrl dereference it directly.
            _httpContext = httpContextAccessor.HttpContext;
            _accountService = accountService;
        }

        public async Task<IEnumerable<LiveShareLink>> GetLinksForSummary(string summaryID) => await _dbContext.LiveShareLinks.Where(link => link.SummaryID == summaryID).ToListAsync();

        public Task<LiveShareLink[]> GetLinksForIncident(string incidentId)
        {
            // Returns an empty array without touching the database, whatever id is given.
            return Task.FromResult(new LiveShareLink[0]);
        }

        public async Task<IEnumerable<LiveShareLink>> GetAllLinks() => await _dbContext.LiveShareLinks.ToListAsync();

        /// <summary>
        /// FirstOrDefaultAsync yields null when nothing matches, and the null-coalescing throw
        /// turns that into a NotFoundException naming the id.
        /// </summary>
        public async Task<LiveShareLink> GetLink(string shareId) => (await _dbContext.LiveShareLinks.FirstOrDefaultAsync(link => link.ShareId == shareId)) ?? throw new NotFoundException("The link with id \"" + shareId + "\" could not be found.");

        public async Task<LiveShareLink> EditLink(string shareId, LiveShareLink editedLink) {
            // Loading the tracked entity means that copying fields and saving updates that same
            // row; ShareId, SecurePW, CreationDate and CreatedByUser keep their stored values.
            LiveShareLink link = await GetLink(shareId);
            link.Active = editedLink.Active;
            link.Description = editedLink.Description;
            link.Notes = editedLink.Notes;
            link.ExpirationDate = editedLink.ExpirationDate;
            link.SummaryID = editedLink.SummaryID;
            await _dbContext.SaveChangesAsync();
            return link;
        }


        /// <summary>
        /// The account id is ignored, so both overloads behave identically.
        /// </summary>
        public Task<LiveShareLink> CreateLink(LiveShareLink newLink, string cloudConnectAccountId) => CreateLink(newLink);

        public async Task<LiveShareLink> CreateLink(LiveShareLink newLink)
        {
            newLink.ShareId = Guid.NewGuid().ToBase32();
            newLink.CreationDate = DateTime.Now;
            // The password is the first 8 characters of a second, independent GUID's ToBase32
            // text.
            newLink.SecurePW = Guid.NewGuid().ToBase32().Substring(0, 8);
            // Null when there is no context, user or identity.
            newLink.CreatedByUser = _httpContext?.User?.Identity?.Name;

            await _dbContext.LiveShareLinks.AddAsync(newLink);
            await _dbContext.SaveChangesAsync();

            return newLink;
        }

        public async Task<LiveShareLink> DeleteLink(string shareId) {
            LiveShareLink link = await GetLink(shareId);
            _dbContext.LiveShareLinks.Remove(link);
            await _dbContext.SaveChangesAsync();
            return link;
        }

        public async Task<LiveShareHistory> AddLinkHistory(LiveShareHistory history)
        {
            history.Date = DateTime.Now;
            history.IPAddress = _httpContext.Connection.RemoteIpAddress.ToString();
            await _dbContext.AddAsync(history);
            await _dbContext.SaveChangesAsync();
            return history;
        }

        public async Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string shareId)
        {
            // Resolving the link first makes an unknown id throw instead of returning an empty
            // sequence, and supplies the DbId that history rows reference.
            LiveShareLink link = await GetLink(shareId);
            // get most recent 200 events only
            return _dbContext.LiveShareHistory.Where(item => item.LinkId == link.DbId).OrderByDescending(item => item.Date).Take(200);
        }

        public string BuildUrl(LiveShareLink link)
        {
            // The format arguments are, in order, the scheme, host, share id and password.
            return string.Format(StringDecoder.GetString042(), _httpContext.Request.Scheme, _httpContext.Request.Host, link.ShareId, link.SecurePW);
        }

    }
}
