using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Common
{
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class DateTimeRange : IDateTimeRange
	{
		public DateTime Start { get; set; }

		public DateTime End { get; set; }

		public DateTimeRange(DateTime start, DateTime end)
		{
			Start = start;
			End = end;
		}

		public DateTimeRange()
		{
		}

		public bool Contains(DateTime time)
		{
			return time >= Start && time <= End;
		}
	}
}
