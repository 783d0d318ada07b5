using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using SharedWebAPI.Models;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// The live share links of summaries: a link shows its summary to anyone holding its id and password.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public interface ILiveShareService
    {
        Task<IEnumerable<LiveShareLink>> GetLinksForSummary(string summaryID);

        Task<IEnumerable<LiveShareLink>> GetAllLinks();

        Task<LiveShareLink> GetLink(string shareId);

        Task<LiveShareLink> EditLink(string shareId, LiveShareLink editedLink);

        Task<LiveShareLink> CreateLink(LiveShareLink newLink);

        Task<LiveShareLink> DeleteLink(string shareId);

        Task<LiveShareHistory> AddLinkHistory(LiveShareHistory history);

        Task<IEnumerable<LiveShareHistory>> GetHistoryForLink(string shareId);

        string BuildUrl(LiveShareLink link);
    }
}
