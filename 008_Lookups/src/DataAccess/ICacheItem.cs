namespace DataAccess
{
	/// <summary>
	/// A cache whose old entries CacheRegistry drops from time to time.
	/// </summary>
	public interface ICacheItem
	{
		void RemoveExpired();
	}
}
