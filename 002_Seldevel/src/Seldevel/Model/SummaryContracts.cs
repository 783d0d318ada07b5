using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// A host of a summary: the collector tracing it and the host's id in it.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class SummaryItem : ISummaryItem
	{
		public string CollectorID { get; set; }
		public int HostID { get; set; }
	}

	/// <summary>
	/// What the summary lists show of a summary; the all-targets summary cannot be deleted.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class SummaryDetails : ISummaryDetails
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public bool IsAllTargets { get; set; }
		public string UniqueID { get; set; }
		public string Name { get; set; }
		public int DbID { get; set; }
		public string ConfigurationID { get; set; }
		public List<ISummaryItem> Hosts { get; set; }
		public bool Deletable => !IsAllTargets;
	}

	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class SummaryChangedEventArgs : ISummaryChangedEventArgs
	{
		public ISummary Summary { get; set; }
	}
}
