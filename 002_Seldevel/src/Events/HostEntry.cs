namespace Events;

/// <summary>
/// A host with a display name and an enabled flag.
/// </summary>
public class HostEntry
{
	/// <summary>
	/// These are plain public fields, so this class neither validates nor sets any of them.
	/// </summary>
	public string DisplayName;
	public AlertClient.NetworkHost Details;
	public bool IsEnabled;
}
