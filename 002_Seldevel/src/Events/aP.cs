namespace Events
{
	/// <summary>
	/// The time axis of one host's latency graph; its times are written by <see cref="TimeAndDate"/>.
	/// </summary>
	public class aP
	{
		private readonly HostLatencyTracker tracker;
		private readonly aO source;

		public aP(HostLatencyTracker tracker, aO source)
		{
			this.tracker = tracker;
			this.source = source;
		}
	}
}
