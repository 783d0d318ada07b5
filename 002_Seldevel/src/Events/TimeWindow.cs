/*
 * Holds a time window in one of four modes and derives a resolved end and span from that mode's
 * inputs: end time and span in Absolute, anchor and reference times in Relative, anchor and a
 * saved tolerance in Anchored and Offset. Most setters raise their event only when the value
 * really changes, and ResolvedChanged reports that the resolved range moved. FormatRange and
 * ParseMode convert between the window and display text.
 */
using aka;
using System;
using System.Collections.Generic;
using Utils;

namespace Events
{
	public class TimeWindow
	{
		public enum TimeWindowMode
		{
			Absolute,
			Relative,
			Anchored,
			Offset
		}

		/// <summary>
		/// Only Relative and Absolute have labels, so LabelOf throws KeyNotFoundException for
		/// Anchored or Offset, and ParseMode can return only these two modes.
		/// </summary>
		private static readonly Dictionary<TimeWindowMode, string> _modeFriendlyString = new Dictionary<TimeWindowMode, string>
		{
			{ TimeWindowMode.Relative, Messages2.RelativeTimeLabel },
			{ TimeWindowMode.Absolute, Messages2.AbsoluteTimeLabel }
		};

		public event Action ModeChanged;
		public event Action AnchorChanged;
		public event Action ActiveChanged;
		public event Action RangeChanged;
		public event Action ResolvedChanged;

		private TimeWindowMode _mode;
		public TimeWindowMode Mode
		{
			get { return _mode; }
			set
			{
				// Leaving Anchored or Offset saves the current resolved span as Tolerance; this
				// runs even when the new mode equals the old one.
				if (_mode == TimeWindowMode.Offset || _mode == TimeWindowMode.Anchored)
				{
					Tolerance = ResolvedSpan;
				}

				if (_mode != value)
				{
					_mode = value;
					if (value == TimeWindowMode.Absolute)
					{
						SyncResolvedFromRange();
					}
					else if (value == TimeWindowMode.Relative)
					{
						ResolveRelative();
					}
					else if (value == TimeWindowMode.Anchored)
					{
						// Anchored ends at the anchor and uses the saved tolerance as its length,
						// while Offset keeps the current end and takes only the tolerance span.
						ResolvedEnd = AnchorTime;
						ResolvedSpan = Tolerance;
					}
					else if (value == TimeWindowMode.Offset)
					{
						ResolvedSpan = Tolerance;
					}

					ModeChanged?.Invoke();
				}
			}
		}

		public bool IsLive
		{
			get
			{
				// Absolute counts as live only while IsActive is set.
				return Mode == TimeWindowMode.Relative || Mode == TimeWindowMode.Anchored || (Mode == TimeWindowMode.Absolute && IsActive);
			}
		}

		private DateTime _anchorTime;
		public DateTime AnchorTime
		{
			get { return _anchorTime; }
			set
			{
				if (_anchorTime != value)
				{
					_anchorTime = value;
					if (Mode == TimeWindowMode.Anchored)
					{
						ResolvedEnd = value;
					}
					else if (Mode == TimeWindowMode.Relative)
					{
						ResolveRelative();
					}

					// While active, the anchor also moves EndTime, which in Absolute mode updates
					// ResolvedEnd and raises RangeChanged.
					if (IsActive)
					{
						EndTime = value;
					}
					AnchorChanged?.Invoke();
				}
			}
		}

		private DateTime _reference;
		/// <summary>
		/// Setting Reference raises no event and re-resolves nothing; in Relative mode it takes
		/// effect at the next anchor or mode change.
		/// </summary>
		public DateTime Reference
		{
			get { return _reference; }
			set { _reference = value; }
		}

		private bool _isActive;
		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					if (IsActive)
					{
						// Activating in Anchored or Absolute snaps ResolvedEnd to the anchor time.
						if (Mode == TimeWindowMode.Anchored || Mode == TimeWindowMode.Absolute)
						{
							ResolvedEnd = AnchorTime;
						}
					}
					ActiveChanged?.Invoke();
				}
			}
		}

		private DateTime _endTime;
		public DateTime EndTime
		{
			get { return _endTime; }
			set
			{
				if (_endTime != value)
				{
					_endTime = value;
					if (Mode == TimeWindowMode.Absolute)
					{
						ResolvedEnd = value;
					}
					RangeChanged?.Invoke();
				}
			}
		}

		private TimeSpan _span;
		public TimeSpan Span
		{
			get { return _span; }
			set
			{
				if (_span != value)
				{
					_span = value;
					if (Mode == TimeWindowMode.Absolute)
					{
						ResolvedSpan = value;
					}
					RangeChanged?.Invoke();
				}
			}
		}

		public DateTime StartTime
		{
			get
			{
				// MinValue means no end is set; subtracting a span from it would throw, so the
				// start stays MinValue.
				if (EndTime != DateTime.MinValue)
				{
					return EndTime - Span;
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		private DateTime _resolvedEnd;
		public DateTime ResolvedEnd
		{
			get { return _resolvedEnd; }
			set
			{
				if (_resolvedEnd != value)
				{
					_resolvedEnd = value;
					ResolvedChanged?.Invoke();
				}
			}
		}

		private TimeSpan _tolerance;
		/// <summary>
		/// Tolerance raises no event; it only feeds the next switch into Anchored or Offset.
		/// </summary>
		public TimeSpan Tolerance
		{
			get { return _tolerance; }
			set { _tolerance = value; }
		}

		private TimeSpan _resolvedSpan;
		public TimeSpan ResolvedSpan
		{
			get { return _resolvedSpan; }
			set
			{
				if (_resolvedSpan != value)
				{
					_resolvedSpan = value;
					ResolvedChanged?.Invoke();
				}
			}
		}

		public DateTime ResolvedStart
		{
			get
			{
				if (ResolvedEnd != DateTime.MinValue)
				{
					return ResolvedEnd - ResolvedSpan;
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		private void SyncResolvedFromRange()
		{
			// Writes the backing fields directly so ResolvedChanged fires once for both values,
			// not once per setter.
			if (ResolvedSpan != Span || ResolvedEnd != EndTime)
			{
				_resolvedSpan = Span;
				_resolvedEnd = EndTime;
				ResolvedChanged?.Invoke();
			}
		}

		private void ResolveRelative()
		{
			// Example: anchor 12:00 and reference 10:00 give end 12:00 and span 2h, so
			// ResolvedStart equals Reference.
			if (ResolvedEnd != AnchorTime || ResolvedStart != Reference)
			{
				_resolvedEnd = AnchorTime;
				_resolvedSpan = AnchorTime - Reference;
				ResolvedChanged?.Invoke();
			}
		}

		public void ClearTimes()
		{
			// Resets backing fields without raising events; Span, Tolerance and the resolved span
			// keep their values.
			_endTime = DateTime.MinValue;
			_resolvedEnd = DateTime.MinValue;
			_anchorTime = DateTime.MinValue;
			_reference = DateTime.MinValue;
		}

		public string FormatRange(DateTime currentTime)
		{
			// An empty string is returned when either resolved end is unset (MinValue) or
			// MaxValue.
			if (ResolvedStart != DateTime.MinValue &&
				ResolvedStart != DateTime.MaxValue &&
				ResolvedEnd != DateTime.MinValue &&
				ResolvedEnd != DateTime.MaxValue)
			{
				DateTime correctStartTime;
				// A window starting before currentTime is shown from currentTime, e.g. 09:00 to
				// 11:00 with currentTime 10:00 shows 10:00 to 11:00.
				if (currentTime != DateTime.MinValue && ResolvedStart < currentTime)
				{
					correctStartTime = currentTime.ToLocalTime();
				}
				else
				{
					correctStartTime = ResolvedStart.ToLocalTime();
				}
				DateTime correctEndTime = ResolvedEnd.ToLocalTime();
				bool isDurationLessThanAnHour = (correctEndTime - correctStartTime) < TimeSpan.FromHours(1);
				// Each end is formatted with whether it lies over a day before Clock.Now and
				// whether the shown duration is under an hour.
				return string.Format(Messages2.TimeRangeFormatString, TimeAndDate.GetTimeSpanText(correctStartTime, (Clock.Now - correctStartTime) > TimeSpan.FromDays(1), isDurationLessThanAnHour), TimeAndDate.GetTimeSpanText(correctEndTime, (Clock.Now - correctEndTime) > TimeSpan.FromDays(1), isDurationLessThanAnHour));
			}
			else
			{
				return string.Empty;
			}
		}

		public static TimeWindowMode? ParseMode(string text)
		{
			// Labels match as case-insensitive substrings with Relative checked first, so text
			// holding both labels parses as Relative.
			if (text.IndexOf(_modeFriendlyString[TimeWindowMode.Relative], StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return TimeWindowMode.Relative;
			}
			if (text.IndexOf(_modeFriendlyString[TimeWindowMode.Absolute], StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return TimeWindowMode.Absolute;
			}
			return null;
		}

		public static string LabelOf(TimeWindowMode mode)
		{
			return _modeFriendlyString[mode];
		}
	}
}
