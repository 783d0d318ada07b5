namespace Seldevel.Persistence
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [Remoting.ConstructClass(Remoting.ConstructType.SingleInitInstance)]
    public class SquadSummaryEntry : ISquadSummaryEntry
    {
        public int DbID { get; set; }
        public int SummaryDbID { get; set; }
        public int SquadDbID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
    }
}
