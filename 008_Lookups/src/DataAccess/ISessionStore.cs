namespace DataAccess
{
	/// <summary>
	/// The stored side of one session (what SessionStore does); 002's ICollectorSession is the same idea.
	/// </summary>
	public interface ISessionStore
	{
	}
}
