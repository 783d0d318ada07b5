namespace Seldevel.Persistence
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [Remoting.ConstructClass(Remoting.ConstructType.SingleInitInstance)]
    public class SquadSession : ISquadSession
    {
        public int DbID { get; set; }
        public string SessionID { get; set; }
        public int SquadDbID { get; set; }
        public string ConfigID { get; set; }
        public int TraceInterval { get; set; }
        public int RunningState { get; set; }
        public string SentinelID { get; set; }
    }
}
