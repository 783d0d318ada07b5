using System;

namespace c
{
	/// <summary>
	/// A range of samples to export, as UTC ticks of its start and end.
	/// </summary>
	public class SampleRange
	{
		public long Start { get; set; }

		public long End { get; set; }

		/// <summary>
		/// The range in local time, with dates when it is not within today.
		/// </summary>
		public string GetDescription()
		{
			DateTime start = new DateTime(Start, DateTimeKind.Utc).ToLocalTime();
			DateTime end = new DateTime(End, DateTimeKind.Utc).ToLocalTime();
			bool withDate = start.Date != DateTime.Today || end.Date != DateTime.Today;
			return Events.TimeAndDate.GetTimeSpanText(start, withDate, true) + aka.Messages2.ah() + Events.TimeAndDate.GetTimeSpanText(end, withDate, true);
		}
	}
}
