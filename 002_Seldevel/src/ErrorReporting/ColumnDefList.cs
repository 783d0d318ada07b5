using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace ErrorReporting
{
	/// <summary>
	/// The columns a grid (trace grid or summary) shows, in order, with the host statistics its rows are requested with.
	/// </summary>
	public class ColumnDefList : List<ColumnDef>
	{
		public StatDefinitionList StatDefs { get; set; }

		public ColumnDefList(IEnumerable<ColumnDef> columns) : base(columns)
		{
		}

		public ColumnDef GetByName(string name)
		{
			return this.FirstOrDefault(def => string.Equals(def.Name, name, StringComparison.InvariantCultureIgnoreCase));
		}

		public ColumnDefList Clone()
		{
			return new ColumnDefList(this.Select(def => def.Clone())) { StatDefs = StatDefs };
		}
	}
}
