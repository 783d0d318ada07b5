namespace Events
{
	/// <summary>
	/// A host graph that came into a session's <see cref="HostRegistry"/> (activated), or was taken out of it.
	/// </summary>
	public class RegistryEventArgs
	{
		public HostLatencyTracker Tracker { get; private set; }

		public bool Activated { get; private set; }

		public RegistryEventArgs(HostLatencyTracker tracker, bool activated = true)
		{
			Tracker = tracker;
			Activated = activated;
		}
	}
}
