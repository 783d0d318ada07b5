using System;
using Caching;
using Newtonsoft.Json;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// The samples of one host that fall into one period of a graph.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class DataPointBucket : IDataPointBucket
	{
		public long Period { get; set; }
		public bool IsStartTrace { get; set; }
		public float FirstLatency { get; set; }
		public float AverageLatency { get; set; }
		public int LatencyCount { get; set; }
		public bool HasNotParticipating { get; set; }
		public int LostPacketCount { get; set; }
		public float Jitter { get; set; }
		public int UnitNumber { get; set; }
		public float LatencyMinimum { get; set; }
		public float LatencyMaximum { get; set; }
		public long RouteBitMask { get; set; }
		public short RouteLength { get; set; }
		public float[] RouteHostLatencies { get; set; }
		public short[] RouteHostSentCount { get; set; }
		public short[] RouteHostLostCount { get; set; }
		public int SampleSetIndexStart { get; set; }
		public int SampleSetIndexEnd { get; set; }

		[JsonIgnore]
		public bool MoreDetailAvailable { get; set; }

		[JsonIgnore]
		public bool FirstIsNotParticipating
		{
			get { return FloatComparer.IsMissing(FirstLatency) && !FloatComparer.IsLoss(FirstLatency); }
		}

		[JsonIgnore]
		public float LostPacketPc
		{
			get { return HasData ? LostPacketCount * 100f / (LatencyCount + LostPacketCount) : 0f; }
		}

		[JsonIgnore]
		public bool HasData
		{
			get { return LatencyCount + LostPacketCount > 0; }
		}

		public void AddLatency(float latency)
		{
			if (FloatComparer.IsLoss(latency))
			{
				LostPacketCount++;
				return;
			}
			if (FloatComparer.IsMissing(latency))
			{
				HasNotParticipating = true;
				return;
			}
			LatencyMinimum = LatencyCount == 0 ? latency : Math.Min(LatencyMinimum, latency);
			LatencyMaximum = LatencyCount == 0 ? latency : Math.Max(LatencyMaximum, latency);
			AverageLatency += (latency - AverageLatency) / (LatencyCount + 1);
			LatencyCount++;
		}
	}
}
