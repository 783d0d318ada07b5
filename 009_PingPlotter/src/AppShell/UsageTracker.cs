namespace AppShell
{
	/// <summary>
	/// What users of the Free mode run into in the time graph (the history limit's nag, a swipe back in time), written to the
	/// app's log.
	/// </summary>
	public class UsageTracker
	{
		public void TrackEvent(string name)
		{
			AppDelegate.Log()?.Info("Usage: " + name);
		}

		public void TrackSwipe()
		{
			TrackEvent("TimeGraphSwipe");
		}
	}

	public partial class AppDelegate
	{
		private static readonly UsageTracker usageTracker = new UsageTracker();

		public static UsageTracker UsageTracker() => usageTracker;
	}
}
