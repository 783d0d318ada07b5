/*
 * Exposes its values as public fields, not properties; nothing here keeps ActiveTargetCount within
 * TargetCount or derives any flag from the counts.
 */
namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SummaryDTO
    {
        public string UniqueID;
        public string Name;
        public int TargetCount;
        public int ActiveTargetCount;
        public bool CanClose;
        public bool CanChangeTargets;
        public bool IsAllTargets;
        public bool Editable;
        public bool IsSidekick;
    }
}
