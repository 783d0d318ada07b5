using System;

namespace Events
{
	public static class TimeAndDate
	{
		/// <summary>
		/// The time of day, with the date when <paramref name="withDate"/>, with seconds when <paramref name="withSeconds"/>.
		/// </summary>
		public static string GetTimeSpanText(DateTime time, bool withDate, bool withSeconds)
		{
			if (withDate)
				return time.ToString(withSeconds ? "G" : "g");
			return time.ToString(withSeconds ? "T" : "t");
		}
	}
}
