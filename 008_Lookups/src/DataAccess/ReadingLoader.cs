using System;
using System.Collections.Generic;
using Caching;

namespace DataAccess
{
	/// <summary>
	/// Loads the readings of a source for a key between two times.
	/// </summary>
	public delegate List<TimedEntry> ReadingLoader(long sourceId, long key, DateTime from, DateTime to);
}
