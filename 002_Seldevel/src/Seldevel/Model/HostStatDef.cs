using System.Linq;
using System.Reflection;
using ErrorReporting;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// A host statistic a server offers. <see cref="All"/> are the ones a collector gives: those
	/// <see cref="StatDefinitionList"/> reads by name, the hop number and the latest latency.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class HostStatDef : IHostStatDef
	{
		public const string HopName = "Hop";
		public const string CurrentName = "Cur";

		public static readonly HostStatDef[] All = new[]
		{
			HopName, StatDefinitionList.LabelName, StatDefinitionList.DescriptionName, StatDefinitionList.StatusName, StatDefinitionList.PinnedName,
			StatDefinitionList.LockedName, StatDefinitionList.SentName, StatDefinitionList.LostName, StatDefinitionList.MinName, StatDefinitionList.MaxName,
			StatDefinitionList.AvgName, CurrentName, StatDefinitionList.PeakName, StatDefinitionList.JitterName, StatDefinitionList.RetriesName
		}.Select((name, index) => new HostStatDef { StatDefID = index + 1, Name = name }).ToArray();

		public int StatDefID { get; set; }
		public string Name { get; set; }
	}
}
