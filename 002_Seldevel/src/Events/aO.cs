namespace Events
{
	/// <summary>
	/// What the time axis of a host graph (<see cref="aP"/>) is made from; one for all graphs of a session.
	/// </summary>
	public class aO
	{
	}
}
