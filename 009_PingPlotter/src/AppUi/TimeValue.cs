/*
 * Holds native-style time and scheduling values. TimeValue splits a TimeSpan into whole seconds
 * and leftover nanoseconds, and SchedulingInfo groups six fields and tests one policy value.
 */
namespace AppUi
{
	using System;


	public struct TimeValue
	{
		public long Seconds, Nanoseconds;

		public TimeValue(TimeSpan span)
		{
			Seconds = (long)span.TotalSeconds;
			// A tick is 100 ns, so 1.5 s gives Seconds 1 and 5,000,000 leftover ticks, which is
			// 500,000,000 nanoseconds.
			Nanoseconds = (span.Ticks % TimeSpan.TicksPerSecond) * 100L;
		}
	}
	public struct SchedulingInfo
	{
		public IntPtr Handle;
		public StatusCode Policy;
		public ViewFlags Parameters;
		public AttributeFlags Attributes;
		public IntPtr Period, Computation;

		public SchedulingInfo(IntPtr handle, StatusCode policy, ViewFlags parameters, AttributeFlags attributes, IntPtr period, IntPtr computation)
		{
			Handle = handle;
			Policy = policy;
			Parameters = parameters;
			Attributes = attributes;
			Period = period;
			Computation = computation;
		}
		
		public bool UsesRealtimePolicy => Policy == StatusCode.MinusTen;
	}
}
