using Caching;

namespace Events
{
	/// <summary>
	/// One column of a host's latency graph: the buckets that fall into it, merged.
	/// </summary>
	public class ScanStatistics
	{
		/// <summary>The column's position in the graph.</summary>
		public int TotalCount;
		public bool IsActive;
		/// <summary>Draws a mark across the column: a trace (re)started or a host did not take part.</summary>
		public bool IsPaused;
		/// <summary>The latency drawn: the average, or the first one when the column only borders a bucket.</summary>
		public float MinLatency;
		/// <summary>The lowest and highest latency.</summary>
		public float AverageLatency;
		public float LastLatency;
		/// <summary>The neighbour's latency the bar is drawn down to, NaN for none.</summary>
		public float MaxLatency;
		public float Threshold;
		public float Deviation2;
		public int SucceededCount2;
		public int FailedCount;
		public long ByteCount;
		public short Flags;
		public float[] Samples;
		public short[] Warnings2;
		public short[] Errors;

		public ScanStatistics()
		{
			Reset();
		}

		public bool HasProgress
		{
			get { return SucceededCount2 + FailedCount > 0; }
		}

		/// <summary>The share of lost packets in percent.</summary>
		public float FailureRate
		{
			get { return HasProgress ? FailedCount * 100f / (SucceededCount2 + FailedCount) : 0f; }
		}

		public void Reset()
		{
			TotalCount = 0;
			IsActive = false;
			IsPaused = false;
			MinLatency = FloatComparer.Missing;
			AverageLatency = FloatComparer.Missing;
			LastLatency = FloatComparer.Missing;
			MaxLatency = float.NaN;
			Threshold = FloatComparer.Missing;
			Deviation2 = float.NaN;
			SucceededCount2 = 0;
			FailedCount = 0;
			ByteCount = 0;
			Flags = 0;
			Samples = null;
			Warnings2 = null;
			Errors = null;
		}
	}
}
