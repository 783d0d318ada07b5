using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;

namespace ErrorReporting
{
	/// <summary>
	/// The host statistics a server offers, with typed tokens for the ones the program reads by name;
	/// any other statistic is a custom text column.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class StatDefinitionList
	{
		public const string LabelName = "Label";
		public const string DescriptionName = "Description";
		public const string StatusName = "Status";
		public const string PinnedName = "Pinned";
		public const string LockedName = "Locked";
		public const string MinName = "Min";
		public const string MaxName = "Max";
		public const string AvgName = "Avg";
		public const string PeakName = "Peak";
		public const string JitterName = "Jitter";
		public const string SentName = "Sent";
		public const string LostName = "Lost";
		public const string RetriesName = "Retries";

		private static readonly string[] KnownNames = { LabelName, DescriptionName, StatusName, PinnedName, LockedName, MinName, MaxName, AvgName, PeakName, JitterName, SentName, LostName, RetriesName, HostStatDef.CurrentName };

		private readonly List<IHostStatDef> definitions;
		private readonly HashSet<string> gridColumnNames = new HashSet<string>();

		public StatDefinitionList(IEnumerable<IHostStatDef> definitions)
		{
			this.definitions = definitions?.ToList() ?? new List<IHostStatDef>();
		}

		public int[] GetDefinitionNames()
		{
			return definitions.Select(d => d.StatDefID).ToArray();
		}

		/// <summary>
		/// Adds a statistic the grids show, numbered after the others, unless one of its name is there: a package's custom
		/// column, or (custom false) a grid column of the program's own, which is not listed among the custom columns.
		/// </summary>
		public void A(IHostStatDef definition, bool custom = true)
		{
			if (definitions.Any(d => d.Name == definition.Name))
				return;
			definition.StatDefID = definitions.Count == 0 ? 1 : definitions.Max(d => d.StatDefID) + 1;
			definitions.Add(definition);
			if (!custom)
				gridColumnNames.Add(definition.Name);
		}

		public ColumnToken<string> Label => Find<string>(LabelName);
		public ColumnToken<string> Description => Find<string>(DescriptionName);
		public ColumnToken<CollectorStatus> CollectorState => Find<CollectorStatus>(StatusName);
		public ColumnToken<bool> Pinned => Find<bool>(PinnedName);
		public ColumnToken<bool> Locked => Find<bool>(LockedName);
		public ColumnToken<float> MinLatency => Find<float>(MinName);
		public ColumnToken<float> MaxLatency => Find<float>(MaxName);
		public ColumnToken<float> AverageLatency => Find<float>(AvgName);
		public ColumnToken<float> PeakLatency => Find<float>(PeakName);
		public ColumnToken<float> Jitter => Find<float>(JitterName);
		public ColumnToken<float> CurrentLatency => Find<float>(HostStatDef.CurrentName);
		public ColumnToken<int> Sent => Find<int>(SentName);
		public ColumnToken<int> Lost => Find<int>(LostName);
		public ColumnToken<int> Retries => Find<int>(RetriesName);

		public IEnumerable<ColumnToken<string>> CustomColumns
		{
			get { return definitions.Where(d => !KnownNames.Contains(d.Name) && !gridColumnNames.Contains(d.Name)).Select(d => new ColumnToken<string>(d)); }
		}

		private ColumnToken<T> Find<T>(string name)
		{
			IHostStatDef definition = definitions.FirstOrDefault(d => d.Name == name);
			return definition == null ? null : new ColumnToken<T>(definition);
		}
	}
}
