using System;
using System.Collections.Generic;
using Seldevel.Common;

namespace Seldevel.ViewModel
{
	/// <summary>
	/// A trace window as the saved layout keeps it: where it was, its columns, the hosts whose time graphs were shown
	/// and its focus (a span in milliseconds, -1 for the offset mode, -2 for the relative mode).
	/// </summary>
	public class TraceWindowDetails
	{
		public string SessionID { get; set; }

		public SeldevelRect WindowPosition { get; set; }

		public float SplitterBarLocation { get; set; }

		public Events.ColumnDisplayStateView ColumnDisplayStates { get; set; }

		public List<int> TimeGraphHostIDs { get; set; } = new List<int>();

		public TimeSpan TimeGraphViewPeriod { get; set; }

		public double FocusPeriod { get; set; }
	}
}
