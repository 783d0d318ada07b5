namespace E
{
	/// <summary>
	/// A grid column of the program's own as a host statistic of the app's list (AppDelegate.HostStatCollection), by the
	/// column's name, as a package's column is (the app passes no caption of its own).
	/// </summary>
	public class Et : Es
	{
		public Et(string name, string caption) : base(name)
		{
		}
	}
}
