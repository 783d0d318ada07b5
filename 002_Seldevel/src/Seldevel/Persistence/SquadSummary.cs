using System;
using System.Collections.Generic;

namespace Seldevel.Persistence
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [Remoting.ConstructClass(Remoting.ConstructType.SingleInitInstance)]
    public class SquadSummary : ISquadSummary
    {
        public int DbID { get; set; }
        public bool IsAllTargets { get; set; }
        public Guid Guid { get; set; }
        public int SquadDbID { get; set; }
        public string Description { get; set; }

        private List<ISquadSummaryEntry> _entries = new List<ISquadSummaryEntry>();
        public List<ISquadSummaryEntry> Entries
        {
            get { return _entries; }
            set { _entries = value; }
        }
    }
}
