using System.Collections.Generic;
using System.Linq;
using ErrorReporting;
using Events;
using Seldevel.Licensing;

namespace Seldevel.Model
{
	/// <summary>
	/// The columns of the trace grid and of summaries: <see cref="All"/> of them (the custom columns added to them), and the
	/// ones a grid of a type shows.
	/// </summary>
	public static class GridVMFromGridType
	{
		public const string AgentName = "Agent";

		public static readonly List<ColumnDef> All = new List<ColumnDef>
		{
			new IdColumnDef("Hop", "Hop number", 36, row => row.Index.ToString()),
			new ColumnDef("Count", "Samples sent", 50, ColumnAlignment.Right, row => row.Sent.ToString()),
			new IkColumnDef("IP", "IP address", 120, row => row.HostName),
			new ColumnDefExtended("Name", "Host name", 180, row => row.AliasName),
			new ColumnDef("Avg", "Average latency (ms)", 50, ColumnAlignment.Right, row => ColumnDef.FormatLatency(row.AverageLatency)),
			new ColumnDef("Min", "Minimum latency (ms)", 50, ColumnAlignment.Right, row => ColumnDef.FormatLatency(row.MinLatency)) { Visible = false },
			new ColumnDef("Max", "Maximum latency (ms)", 50, ColumnAlignment.Right, row => ColumnDef.FormatLatency(row.MaxLatency)) { Visible = false },
			new ColumnDef("Cur", "Current latency (ms)", 50, ColumnAlignment.Right, row => ColumnDef.FormatLatency(row.CurrentLatency)),
			new ColumnDef("PL%", "Packet loss (%)", 50, ColumnAlignment.Right, row => row.Sent > 0 ? row.LossPercent.ToString("0.0") : string.Empty),
			new ColumnDef("Jitter", "Jitter (ms)", 50, ColumnAlignment.Right, row => ColumnDef.FormatLatency(row.Jitter)) { Visible = false },
			new ColumnDef("MOS", "Call quality (MOS)", 50, ColumnAlignment.Right, row => float.IsNaN(row.Mos) ? string.Empty : row.Mos.ToString("0.00")) { Visible = false },
			new GraphColumnDef("Graph", "Latency graph", 300) { Caption = "Latency (ms)" },
			new CompactColumnDef(AgentName, "Agent the target is traced from", 100, row => row.Collector?.GetSentinelName()) { GridType = GridType.Summary },
		};

		/// <summary>
		/// Adds a custom column (the settings' or a package's) to the ones grids show.
		/// </summary>
		public static void Register(ColumnDef def)
		{
			lock (All)
				All.Add(def);
		}

		/// <summary>
		/// Copies of the columns a grid of the type shows (the agent's only when agents are on), requested with the statistics given.
		/// </summary>
		public static ColumnDefList Create(GridType gridType, LicenseStatusMode mode, bool magnetoEnabled, StatDefinitionList statDefs)
		{
			lock (All)
				return new ColumnDefList(All.Where(def => def.GridType.HasFlag(gridType) && (magnetoEnabled || def.Name != AgentName)).Select(def => def.Clone())) { StatDefs = statDefs };
		}
	}
}
