using System;
using ErrorReporting;

namespace DataAccess
{
	/// <summary>
	/// A place where older data of sessions is kept apart from their databases.
	/// </summary>
	public interface ISessionArchive
	{
		void Delete(long sessionId);

		CachedEntry FindRoute(MonitoredSampleSet collector, long sessionId, DateTime time, out int routeId);
	}
}
