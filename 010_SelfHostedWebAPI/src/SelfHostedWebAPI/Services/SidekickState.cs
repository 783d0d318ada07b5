using System.Reflection;
using Seldevel.Licensing;
using Seldevel.Sidekick;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// What the web interface shows of Sidekick: whether the licence offers it, its stage, its summary and its targets.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SidekickState
    {
        public SidekickStage Stage { get; set; }
        public LicenseStatusMode LicenseMode { get; set; }
        public bool SidekickAvailable { get; set; }
        public string SidekickSummaryID { get; set; }
        public SidekickTargetDefinition[] Targets { get; set; }
    }

    /// <summary>
    /// A Sidekick target with the link of its shared page.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SidekickTargetExport
    {
        public string ShareUrl { get; set; }
        public SidekickTargetDefinition TargetDefinition { get; set; }
    }
}
