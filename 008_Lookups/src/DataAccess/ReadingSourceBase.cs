namespace DataAccess
{
	/// <summary>
	/// A source of readings for one device.
	/// </summary>
	public abstract class ReadingSourceBase
	{
	}
}
