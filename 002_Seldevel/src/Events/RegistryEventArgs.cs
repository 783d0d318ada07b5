namespace Events
{
	/// <summary>
	/// A host graph that came into a session's <see cref="HostRegistry"/>.
	/// </summary>
	public class RegistryEventArgs
	{
		public HostLatencyTracker Tracker { get; private set; }

		public RegistryEventArgs(HostLatencyTracker tracker)
		{
			Tracker = tracker;
		}
	}
}
