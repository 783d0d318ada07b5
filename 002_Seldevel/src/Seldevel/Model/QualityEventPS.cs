using System;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// A stretch of samples with its quality score and the totals it was scored from.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class QualityEventPS : IQualityEventPS
	{
		public float TotalLatency { get; set; }
		public int LatencyCount { get; set; }
		public float TotalJitter { get; set; }
		public int JitterCount { get; set; }
		public int LostPacketCount { get; set; }
		public DateTime StartTime { get; set; }
		public float PeriodSeconds { get; set; }
		public float SampleSizeSeconds { get; set; }
		public float QualityScore { get; set; }
	}
}
