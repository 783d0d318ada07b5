using Seldevel.Sidekick;

namespace App.Metrics
{
	/// <summary>
	/// The targets Sidekick traces unless it is given others: the nearest device, the two DNS servers and the internet.
	/// </summary>
	public static class TargetCatalog
	{
		public static SidekickTargetDefinition[] DefaultTargets => new[]
		{
			new SidekickTargetDefinition { OriginalTarget = aka.Messages2.Ch(), Label = aka.Messages2.SidekickNearestLabel() },
			new SidekickTargetDefinition { OriginalTarget = aka.Messages2.Cg(), Label = aka.Messages2.SidekickDns1Label() },
			new SidekickTargetDefinition { OriginalTarget = aka.Messages2.CH(), Label = aka.Messages2.SidekickDns2Label() },
			new SidekickTargetDefinition { OriginalTarget = aka.Messages2.SidekickInternetTarget(), Label = aka.Messages2.SidekickInternetLabel() }
		};
	}
}
