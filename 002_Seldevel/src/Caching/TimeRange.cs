namespace Caching
{
	/// <summary>
	/// A span of ticks; the empty range asks for nothing.
	/// </summary>
	public class TimeRange
	{
		private long startTicks;
		private long endTicks;

		public long GetStartTicks() => startTicks;

		public void SetStartTicks(long value) => startTicks = value;

		public long GetEndTicks() => endTicks;

		public void SetEndTicks(long value) => endTicks = value;

		public bool IsEmpty() => startTicks == 0L && endTicks == 0L;

		public static TimeRange Empty() => new TimeRange();
	}
}
