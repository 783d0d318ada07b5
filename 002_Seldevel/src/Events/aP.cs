using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Utils;

namespace Events
{
	/// <summary>
	/// The time axis of one host's latency graph; its times are written by <see cref="TimeAndDate"/>.
	/// </summary>
	public class aP
	{
		private static readonly TimeSpan[] Steps = new[] { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400, 172800, 604800 }
			.Select(seconds => TimeSpan.FromSeconds(seconds)).ToArray();

		private readonly HostLatencyTracker tracker;
		private readonly aO source;

		public aP(HostLatencyTracker tracker, aO source)
		{
			this.tracker = tracker;
			this.source = source;
		}

		/// <summary>
		/// The labels along the graph's width: local times at whole steps, as many as fit side by side (measured by
		/// <paramref name="measure"/>), with the date when the graph spans more than a day.
		/// </summary>
		public List<TimeLabel> GetLabels(Func<string, double> measure, int width)
		{
			List<TimeLabel> labels = new List<TimeLabel>();
			DateTime start = tracker.GetWindowStart();
			DateTime end = tracker.GetStartTime();
			if (width <= 0 || end <= start)
				return labels;
			bool withDate = end - start > TimeSpan.FromDays(1);
			double pixelsPerTick = width / (double)(end - start).Ticks;
			TimeSpan step = Steps.Last();
			foreach (TimeSpan candidate in Steps)
			{
				bool withSeconds = candidate < TimeSpan.FromMinutes(1);
				double labelWidth = measure(TimeAndDate.GetTimeSpanText(end.ToLocalTime(), withDate, withSeconds)) * 1.5;
				if (candidate.Ticks * pixelsPerTick >= labelWidth)
				{
					step = candidate;
					break;
				}
			}
			DateTime localStart = start.ToLocalTime();
			TimeSpan offset = localStart - start;
			for (DateTime time = localStart.FloorToWholePeriod(step.Ticks).Add(step); time - offset <= end; time = time.Add(step))
			{
				string text = TimeAndDate.GetTimeSpanText(time, withDate, step < TimeSpan.FromMinutes(1));
				double tickX = (time - offset - start).Ticks * pixelsPerTick;
				double textWidth = measure(text);
				labels.Add(new TimeLabel { X = tickX - textWidth / 2, TickOffset = textWidth / 2, Text = text });
			}
			return labels;
		}
	}

	/// <summary>
	/// A time written under a graph: where its text starts, how far its tick is from there, and the text.
	/// </summary>
	public class TimeLabel
	{
		public double X;
		public double TickOffset;
		public string Text;
	}
}
