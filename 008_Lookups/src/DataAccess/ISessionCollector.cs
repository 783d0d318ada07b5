namespace DataAccess
{
	/// <summary>
	/// What gathers a stored session's traces (SessionCollector); 002's ITraceController is the same idea.
	/// </summary>
	public interface ISessionCollector
	{
	}
}
