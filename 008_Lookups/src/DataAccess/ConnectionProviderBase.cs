using System.Data.Common;

namespace DataAccess
{
	/// <summary>
	/// A source of connections of one kind to one database.
	/// </summary>
	public abstract class ConnectionProviderBase<T> where T : DbConnection
	{
	}
}
