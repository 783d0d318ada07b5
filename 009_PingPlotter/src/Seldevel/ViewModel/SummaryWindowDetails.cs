using System;
using Seldevel.Common;

namespace Seldevel.ViewModel
{
	/// <summary>
	/// A summary window as the saved layout keeps it: which summary, where it was, its columns and time graph period.
	/// </summary>
	public class SummaryWindowDetails
	{
		public string SummaryUniqueID { get; set; }

		public SeldevelRect WindowPosition { get; set; }

		public float SplitterBarLocation { get; set; }

		public Events.ColumnDisplayStateView ColumnDisplayStates { get; set; }

		public TimeSpan TimeGraphViewPeriod { get; set; }
	}
}
