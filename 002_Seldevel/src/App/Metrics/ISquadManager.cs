/*
 * Contract for storing squads, their sessions and their summaries: squads are read, saved and
 * deleted by int id or by guid, squad sessions are listed per squad and saved or removed singly,
 * and summaries and their entries are saved, listed per squad and deleted by summary id.
 */
using Seldevel.Persistence;

namespace App.Metrics
{
    public interface ISquadManager
    {
        ISquad[] GetAllSquads();

        void DeleteSquad(int squadId);

        void SaveSquad(ISquad squad);

        ISquad GetSquadByGuid(string guid);

        ISquadSession[] GetSquadSessions(int squadId);

        void SaveSquadSession(ISquadSession session);

        void RemoveSquadSession(int sessionId);

        /// <summary>
        /// Links a session, named by its guid string, to a squad named by int id.
        /// </summary>
        void AssignSquadMember(string sessionGuid, int squadId);

        void SaveSquadSummary(ISquadSummary summary);

        void SaveSquadSummaryEntry(ISquadSummaryEntry entry);

        void DeleteSummary(int summaryId);

        void DeleteSummaryEntries(int summaryId);

        /// <summary>
        /// Takes the three ids directly, whereas SaveSquadSummaryEntry above takes a whole entry
        /// object.
        /// </summary>
        void InsertSummaryEntry(int summaryId, string sessionId, int squadId);

        ISquadSummary[] GetSquadSummaries(int squadId);

        void DeleteSquadByGuid(string guid);
    }
}
