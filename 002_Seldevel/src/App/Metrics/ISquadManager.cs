using Seldevel.Persistence;

namespace App.Metrics
{
    public interface ISquadManager
    {
        ISquad[] GetSquads();

        void DeleteSquad(int squadId);

        void SaveSquad(ISquad squad);

        ISquad FindSquad(string name);

        ISquadSession[] GetSquadSessions(int squadId);

        void SaveSquadSession(ISquadSession session);

        void RemoveSquadSession(int sessionId);

        void AssignSquadMember(string sessionName, int squadId);

        void SaveSquadSummary(ISquadSummary summary);

        void SaveSquadSummaryEntry(ISquadSummaryEntry entry);

        void ClearSquadSummary(int squadId);

        void ResetSquad(int squadId);

        void UpdateSquad(int squadId, string name, int order);

        ISquadSummary[] GetSquadSummaries(int squadId);

        void RenameSquad(string name);
    }
}
