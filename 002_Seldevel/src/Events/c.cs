/*
 * Two classes are defined here. BucketSeries keeps data-point buckets keyed by tick in a
 * BucketList and searches them by binary search. It uses that search to decide which tick span to
 * load next for a view window, and which span of buckets can be loaded at more detail.
 * RouteHostEntry holds the display state of one host on a route. Most of its values are read from
 * and written through the column tokens of its IRouteHostStat, and local fields are used while no
 * stat is attached. Its Update, UpdateFrom and Set methods store new values and return whether
 * anything shown has changed.
 */
using System;
using System.Net;
using System.Numerics;
using Caching;
using FileWatch;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;

namespace Events
{
	public class BucketSeries
	{
		/// <summary>
		/// Binary search over Buckets.Keys, which must be in ascending order. It returns the index
		/// of an exact match, or else the bitwise complement of the index where tick would be
		/// inserted. For example, with keys 10, 20 and 30 and a tick of 25, it narrows to low = 2
		/// and returns ~2 = -3. An empty series returns ~0 = -1.
		/// </summary>
		public int FindIndex(long tick)
		{
			int low = 0;
			int high = this.Buckets.Count - 1;
			while (low <= high)
			{
				int mid = low + (high - low) / 2;
				bool below = tick < this.Buckets.Keys[mid];
				if (below)
				{
					high = mid - 1;
				}
				else
				{
					bool above = tick > this.Buckets.Keys[mid];
					if (above)
					{
						low = mid + 1;
					}
					else
					{
						return mid;
					}
				}
			}
			return ~low;
		}

		public TimeSpan Period { get; set; }

		public int Level { get; set; }

		public bool Aggregated { get; set; }

		public bool Partial { get; set; }

		/// <summary>
		/// Returns long.MinValue when there are no buckets; ComputeRange tests for that value to
		/// detect an empty series.
		/// </summary>
		public long FirstTick
		{
			get
			{
				bool empty = this.Buckets.Count <= 0;
				long result;
				if (empty)
				{
					result = -9223372036854775808L;
				}
				else
				{
					result = this.Buckets.Keys[0];
				}
				return result;
			}
		}

		public long LastTick
		{
			get
			{
				bool empty = this.Buckets.Count <= 0;
				long result;
				if (empty)
				{
					result = -9223372036854775808L;
				}
				else
				{
					result = this.Buckets.Keys[this.Buckets.Count - 1];
				}
				return result;
			}
		}

		/// <summary>
		/// Locks on the Buckets instance itself, so any other code that locks the same object is
		/// serialized with this clear.
		/// </summary>
		public void Clear()
		{
			object buckets = this.Buckets;
			lock (buckets)
			{
				this.Buckets.Clear();
			}
		}

		/// <summary>
		/// Chooses the tick span to fetch for the view window. The margin is one fifth of the view
		/// width, rounded down to a whole period. A 10-hour view with a 45-minute period gives 120
		/// minutes minus (120 mod 45), which is 90 minutes. An empty series, or a change of period,
		/// level or aggregated flag, gets the whole floored window widened by the margin on both
		/// sides. Otherwise only the side that lacks data is fetched, and sides at minTime or
		/// maxTime are not extended. Returns TimeRange.Empty when nothing is missing or the span
		/// has zero length.
		/// </summary>
		public TimeRange ComputeRange(TimeSpan period, int level, bool aggregated, bool partial, DateTime viewStart, DateTime viewEnd, DateTime minTime, DateTime maxTime, long periodTicks)
		{
			long startTicks = viewStart.FloorToWholePeriod(periodTicks).Ticks;
			long endTicks = viewEnd.FloorToWholePeriod(periodTicks).Ticks;
			long margin = (viewEnd - viewStart).Ticks / 5L;
			bool hasPeriod = periodTicks > 0L;
			if (hasPeriod)
			{
				margin -= margin % periodTicks;
			}
			TimeRange result = new TimeRange();
			// long.MinValue is the FirstTick sentinel for a series with no buckets.
			bool noData = this.FirstTick == -9223372036854775808L;
			if (noData)
			{
				result.SetStartTicks(startTicks - margin);
				result.SetEndTicks(endTicks + margin);
			}
			else
			{
				// The partial argument is not part of this comparison.
				bool settingsChanged = period != this.Period || level != this.Level || aggregated != this.Aggregated;
				if (settingsChanged)
				{
					result.SetStartTicks(startTicks - margin);
					result.SetEndTicks(endTicks + margin);
				}
				else
				{
					bool bothSidesMissing = viewStart.Ticks < this.FirstTick && this.FirstTick > minTime.Ticks && viewEnd.Ticks > this.LastTick && this.LastTick < maxTime.Ticks;
					if (bothSidesMissing)
					{
						result.SetStartTicks(startTicks - margin);
						result.SetEndTicks(endTicks + margin);
					}
					else
					{
						// Subtracting one period means a view that starts inside the first
						// bucket's period still counts as missing its start. The fetch then ends
						// at the existing FirstTick.
						bool startMissing = viewStart.Ticks - periodTicks < this.FirstTick && this.FirstTick > minTime.Ticks;
						if (startMissing)
						{
							result.SetStartTicks(startTicks - margin);
							result.SetEndTicks(this.FirstTick);
						}
						else
						{
							bool endMissing = viewEnd.Ticks > this.LastTick && this.LastTick < maxTime.Ticks;
							if (endMissing)
							{
								// Starts one period after the last bucket, so the bucket already
								// held is not fetched again.
								result.SetStartTicks(this.LastTick + periodTicks);
								result.SetEndTicks(endTicks + margin);
							}
							else
							{
								return TimeRange.Empty();
							}
						}
					}
				}
			}
			bool emptyRange = result.GetEndTicks() == result.GetStartTicks();
			if (emptyRange)
			{
				result = TimeRange.Empty();
			}
			return result;
		}

		/// <summary>
		/// Finds the buckets that cover start, floored to a period, through end, ceiled to a
		/// period. A negative search result is turned into its insertion point, so the bucket just
		/// after endTicks can be included. The last index is then clamped into the list. It scans
		/// forward for the first bucket with MoreDetailAvailable and backward for the last one, and
		/// returns the span between their Period values. Returns null when no bucket has more
		/// detail. An empty series gives first = 0 and last = -1, so the loop is skipped.
		/// </summary>
		public TimeRange FindDetailRange(DateTime start, DateTime end, long periodTicks)
		{
			long startTicks = start.FloorToWholePeriod(periodTicks).Ticks;
			long endTicks = end.CeilToWholePeriod(periodTicks).Ticks;
			int first = this.FindIndex(startTicks);
			int last = this.FindIndex(endTicks);
			bool firstMissing = first < 0;
			if (firstMissing)
			{
				first = ~first;
			}
			bool lastMissing = last < 0;
			if (lastMissing)
			{
				last = ~last;
			}
			bool firstNegative = first < 0;
			if (firstNegative)
			{
				first = 0;
			}
			bool lastTooLarge = last >= this.Buckets.Count;
			if (lastTooLarge)
			{
				last = this.Buckets.Count - 1;
			}
			TimeRange timeRange = null;
			int i = first;
			while (i <= last)
			{
				IDataPointBucket dataPointBucket = this.Buckets.Values[i];
				bool moreDetailAvailable = dataPointBucket.MoreDetailAvailable;
				if (moreDetailAvailable)
				{
					// The backward scan stops at i, which has more detail itself, so it always
					// finds a match and the range is always set.
					int j = last;
					while (j >= i)
					{
						IDataPointBucket dataPointBucket2 = this.Buckets.Values[j];
						bool moreDetailAvailable2 = dataPointBucket2.MoreDetailAvailable;
						if (moreDetailAvailable2)
						{
							TimeRange value = new TimeRange();
							value.SetStartTicks(dataPointBucket.Period);
							value.SetEndTicks(dataPointBucket2.Period);
							timeRange = value;
							break;
						}
						j--;
					}
					break;
				}
				i++;
			}
			return timeRange;
		}

		public BucketList<long, IDataPointBucket> Buckets = new BucketList<long, IDataPointBucket>();

		public const int DefaultSegments = 5;
	}


	public class RouteHostEntry
	{
		public IHost Host { get; set; }

		public int Index { get; set; }

		public IRouteHostStat RouteStat { get; set; }

		/// <summary>
		/// The getter reads the stat column and uses the local field as the fallback value. The
		/// setter keeps the local field and also writes to the stat when one is attached.
		/// Description, Pinned and Locked follow the same pattern.
		/// </summary>
		public string Label
		{
			get
			{
				return this.RouteStat?.StatDefs.Label.GetValue(this.RouteStat, this.label) ?? this.label;
			}
			set
			{
				this.label = value;
				if (this.RouteStat != null)
				{
					this.RouteStat.StatDefs.Label.SetValue(this.RouteStat, value);
				}
			}
		}

		public string Description
		{
			get
			{
				return this.RouteStat?.StatDefs.Description.GetValue(this.RouteStat, this.description) ?? this.description;
			}
			set
			{
				this.description = value;
				if (this.RouteStat != null)
				{
					this.RouteStat.StatDefs.Description.SetValue(this.RouteStat, value);
				}
			}
		}

		public CollectorStatus CollectorState
		{
			get
			{
				// Unlike the other properties, an attached stat falls back to Uninitialized rather
				// than to the local field.
				return this.RouteStat?.StatDefs.CollectorState.GetValue(this.RouteStat, CollectorStatus.Uninitialized) ?? this.collectorState;
			}
			set
			{
				this.collectorState = value;
				if (this.RouteStat != null)
				{
					this.RouteStat.StatDefs.CollectorState.SetValue(this.RouteStat, value);
				}
			}
		}

		public bool Pinned
		{
			get
			{
				return this.RouteStat?.StatDefs.Pinned.GetValue(this.RouteStat, this.pinned) ?? this.pinned;
			}
			set
			{
				this.pinned = value;
				if (this.RouteStat != null)
				{
					this.RouteStat.StatDefs.Pinned.SetValue(this.RouteStat, value);
				}
			}
		}

		public bool Locked
		{
			get
			{
				return this.RouteStat?.StatDefs.Locked.GetValue(this.RouteStat, this.locked) ?? this.locked;
			}
			set
			{
				this.locked = value;
				if (this.RouteStat != null)
				{
					this.RouteStat.StatDefs.Locked.SetValue(this.RouteStat, value);
				}
			}
		}

		public float MinLatency
		{
			get
			{
				// NaN means no stat is attached, while 0 is the fallback when a stat is attached.
				// MaxLatency, AverageLatency, PeakLatency and Jitter behave the same way.
				return this.RouteStat?.StatDefs.MinLatency.GetValue(this.RouteStat, 0f) ?? float.NaN;
			}
		}

		public float MaxLatency
		{
			get
			{
				return this.RouteStat?.StatDefs.MaxLatency.GetValue(this.RouteStat, 0f) ?? float.NaN;
			}
		}

		public float AverageLatency
		{
			get
			{
				return this.RouteStat?.StatDefs.AverageLatency.GetValue(this.RouteStat, 0f) ?? float.NaN;
			}
		}

		public float PeakLatency
		{
			get
			{
				return this.RouteStat?.StatDefs.PeakLatency.GetValue(this.RouteStat, 0f) ?? float.NaN;
			}
		}

		public float Jitter
		{
			get
			{
				return this.RouteStat?.StatDefs.Jitter.GetValue(this.RouteStat, 0f) ?? float.NaN;
			}
		}

		public float CurrentLatency
		{
			get
			{
				// Falls back to NaN even when a stat is attached, so a missing current sample
				// cannot be mistaken for zero.
				return this.RouteStat?.StatDefs.CurrentLatency.GetValue(this.RouteStat, float.NaN) ?? float.NaN;
			}
		}

		/// <summary>
		/// The call quality (mean opinion score, 1 to 4.4) the hop's latency, jitter and loss give; none without a latency.
		/// </summary>
		public float Mos
		{
			get
			{
				// A NaN jitter is treated as zero so that a missing jitter does not turn the score
				// into NaN.
				return float.IsNaN(this.AverageLatency) ? float.NaN : (float)CallQuality(this.AverageLatency, float.IsNaN(this.Jitter) ? 0f : this.Jitter, this.LossPercent);
			}
		}

		/// <summary>
		/// Latency plus twice the jitter plus 10 gives an effective latency. That sets a rating,
		/// which drops more steeply from 160 upward, and each percent of loss subtracts 2.5 more.
		/// The cubic maps the rating to a score, and a rating of 0 or less scores 1. For a latency
		/// of 20, jitter of 5 and no loss: the effective latency is 40, the rating is 93.2 - 1 =
		/// 92.2, and the score is about 1 + 3.227 + 0.162 = 4.39.
		/// </summary>
		public static double CallQuality(double latency, double jitter, double lossPercent)
		{
			double effectiveLatency = latency + jitter * 2 + 10;
			double r = (effectiveLatency < 160 ? 93.2 - effectiveLatency / 40 : 93.2 - (effectiveLatency - 120) / 10) - lossPercent * 2.5;
			return r <= 0 ? 1 : 1 + 0.035 * r + 0.000007 * r * (r - 60) * (100 - r);
		}

		/// <summary>
		/// Whether an alert watches the hop's host.
		/// </summary>
		public bool HasAlert
		{
			get
			{
				return this.Collector != null && this.Host != null && this.Collector.HostHasAlert(this.Host.HostID);
			}
		}

		public int Sent
		{
			get
			{
				return this.RouteStat?.StatDefs.Sent.GetValue(this.RouteStat, 0) ?? 0;
			}
		}

		public int Lost
		{
			get
			{
				return this.RouteStat?.StatDefs.Lost.GetValue(this.RouteStat, 0) ?? 0;
			}
		}

		public int Received
		{
			get
			{
				// Derived from the stat counts rather than stored; with 12 sent and 3 lost it is
				// 9.
				return this.Sent - this.Lost;
			}
		}

		public int Retries
		{
			get
			{
				return this.RouteStat?.StatDefs.Retries.GetValue(this.RouteStat, 0) ?? 0;
			}
		}

		public ICollector Collector { get; set; }

		/// <summary>
		/// The setter also recomputes AddressNumeric and HostName, so assign the property rather
		/// than the field to keep all three in step.
		/// </summary>
		public IPAddress Address
		{
			get
			{
				return this.address;
			}
			set
			{
				this.address = value;
				this.AddressNumeric = AddressComparer.ToNumber(this.address);
				this.HostName = AddressComparer.ToText(this.address);
			}
		}

		public BigInteger AddressNumeric { get; private set; }

		public string HostName { get; private set; }

		public string AliasName { get; private set; }

		public float Score { get; private set; }

		public bool Active { get; private set; }

		public bool Visible { get; set; }

		public bool Reachable { get; private set; }

		public bool Responding { get; private set; }

		public DateTime RangeStart { get; private set; }

		public DateTime RangeEnd { get; private set; }

		public float LossPercent
		{
			get
			{
				if (this.Sent <= 0)
				{
					return 0f;
				}
				// For example, 3 lost of 12 sent gives 25. When nothing has been sent the result
				// is 0 rather than a division by zero.
				return (float)this.Lost / (float)this.Sent * 100f;
			}
		}

		public bool HasLoss
		{
			get
			{
				return this.LossPercent > 0f && !this.Host.IsEmpty();
			}
		}

		/// <summary>
		/// The stored value is the group ID; Score starts as NaN until SetLatency is called.
		/// </summary>
		public RouteHostEntry(int bgGroupID)
		{
			this.Index = bgGroupID;
			this.Address = IPAddress.None;
			this.AliasName = aka.Messages2.F();
			this.Score = float.NaN;
			this.Reachable = false;
		}

		/// <summary>
		/// The change flag is computed before any field is overwritten. A host that is null now or
		/// was null before, or that has a different HostID, counts as a new host. A new host resets
		/// reachability, the range and the attached stats.
		/// </summary>
		public bool Update(int bgGroupID, bool bgGroupEnabled, IHost host)
		{
			bool hostChanged = this.Host == null || host == null || this.Host.HostID != host.HostID;
			string text = (host == null) ? aka.Messages2.BQ() : host.PreferredName;
			bool result = this.Responding != bgGroupEnabled || this.Index != bgGroupID || (host != null && !object.Equals(this.Address, host.IPAddress)) || this.AliasName != text || this.Host != host;
			this.Responding = bgGroupEnabled;
			this.Index = bgGroupID;
			this.Address = (host != null) ? host.IPAddress : IPAddress.None;
			this.AliasName = text;
			this.Host = host;
			if (hostChanged)
			{
				this.Reset();
			}
			return result;
		}

		/// <summary>
		/// Keeps the attached RouteStat object but clears its statistics.
		/// </summary>
		public void Reset()
		{
			this.Reachable = false;
			this.SetRange(DateTime.MinValue, DateTime.MinValue);
			IRouteHostStat routeHostStat = this.RouteStat;
			if (routeHostStat != null)
			{
				routeHostStat.ClearStats();
			}
		}

		/// <summary>
		/// Null sorts before any value, and values of different types give -1 in both orders.
		/// Strings compare ordinally. Any other value is unboxed as a float, so it must be a boxed
		/// float or the cast throws.
		/// </summary>
		private int CompareValues(object first, object second)
		{
			bool bothNull = first == null && second == null;
			int result;
			if (bothNull)
			{
				result = 0;
			}
			else
			{
				bool firstNull = first == null;
				if (firstNull)
				{
					result = -1;
				}
				else
				{
					bool secondNull = second == null;
					if (secondNull)
					{
						result = 1;
					}
					else
					{
						Type type = first.GetType();
						Type type2 = second.GetType();
						bool differentTypes = type != type2;
						if (differentTypes)
						{
							result = -1;
						}
						else
						{
							bool isString = type == typeof(string);
							if (isString)
							{
								result = string.CompareOrdinal((string)first, (string)second);
							}
							else
							{
								result = this.CompareFloats((float)first, (float)second);
							}
						}
					}
				}
			}
			return result;
		}

		private int CompareFloats(float first, float second)
		{
			// Values within RouteTraceMonitor.Epsilon of each other count as equal, so tiny float
			// noise does not register as a change.
			bool equal = FloatComparer.AreEqual(first, second, RouteTraceMonitor.Epsilon);
			int result;
			if (equal)
			{
				result = 0;
			}
			else
			{
				bool greater = first > second;
				if (greater)
				{
					result = 1;
				}
				else
				{
					result = -1;
				}
			}
			return result;
		}

		/// <summary>
		/// The result stays true unless a stat was already attached, the entry is reachable and
		/// every core column matches within epsilon. In that case Retries decides. A missing
		/// Retries token on the old stat keeps the result true. A missing one on the new stat boxes
		/// null, and int.CompareTo(null) returns 1.
		/// </summary>
		public bool UpdateFrom(IRouteHostStat stat)
		{
			bool changed = true;
			if (this.RouteStat != null && this.Reachable
				&& this.RouteStat.StatDefs.Sent.GetValue(this.RouteStat, 0) - stat.StatDefs.Sent.GetValue(stat, 0) == 0
				&& this.CompareFloats(this.RouteStat.StatDefs.Jitter.GetValue(this.RouteStat, 0f), stat.StatDefs.Jitter.GetValue(stat, 0f)) == 0
				&& this.CompareFloats(this.RouteStat.StatDefs.MinLatency.GetValue(this.RouteStat, 0f), stat.StatDefs.MinLatency.GetValue(stat, 0f)) == 0
				&& this.CompareFloats(this.RouteStat.StatDefs.MaxLatency.GetValue(this.RouteStat, 0f), stat.StatDefs.MaxLatency.GetValue(stat, 0f)) == 0
				&& this.CompareFloats(this.RouteStat.StatDefs.AverageLatency.GetValue(this.RouteStat, 0f), stat.StatDefs.AverageLatency.GetValue(stat, 0f)) == 0
				&& this.CompareFloats(this.RouteStat.StatDefs.PeakLatency.GetValue(this.RouteStat, 0f), stat.StatDefs.PeakLatency.GetValue(stat, 0f)) == 0
				&& string.Compare(this.RouteStat.StatDefs.Label.GetValue(this.RouteStat, null), stat.StatDefs.Label.GetValue(stat, null), StringComparison.InvariantCulture) == 0
				&& this.RouteStat.StatDefs.CollectorState.GetValue(this.RouteStat, CollectorStatus.Uninitialized).CompareTo(stat.StatDefs.CollectorState.GetValue(stat, CollectorStatus.Uninitialized)) == 0)
			{
				ColumnToken<int> retriesToken = this.RouteStat.StatDefs.Retries;
				if (retriesToken != null)
				{
					int retries = retriesToken.GetValue(this.RouteStat, 0);
					changed = retries.CompareTo((object)stat.StatDefs.Retries?.GetValue(stat, 0)) != 0;
				}
			}
			// Custom columns are compared only while no change has been found yet. RouteStat is
			// non-null whenever that is so.
			foreach (ColumnToken<string> token in stat.StatDefs.CustomColumns)
			{
				if (changed)
				{
					break;
				}
				string newValue = stat.GetValue<string>(token, null);
				string oldValue = this.RouteStat.GetValue<string>(token, null);
				if (oldValue != newValue)
				{
					changed = true;
				}
			}
			this.Reachable = true;
			this.SetRange(stat.RangeStart, stat.RangeEnd);
			// Stores a clone of stat rather than stat itself. The cast requires stat to be a
			// StatsHolder.
			this.RouteStat = (IRouteHostStat)((StatsHolder)(object)stat).Clone();
			return changed;
		}

		public bool SetMeasures(HopSample latest, HopSample prior)
		{
			// Compares both samples against the stored ones before replacing them, within
			// RouteTraceMonitor.Epsilon.
			bool result = !HopSample.AreEqual(this.LatestMeasure, latest, RouteTraceMonitor.Epsilon) || !HopSample.AreEqual(this.PriorMeasure, prior, RouteTraceMonitor.Epsilon);
			this.LatestMeasure = latest;
			this.PriorMeasure = prior;
			return result;
		}

		public bool SetLatency(float latency)
		{
			bool result = !FloatComparer.AreEqual(latency, this.Score, RouteTraceMonitor.Epsilon);
			this.Score = latency;
			return result;
		}

		public bool SetActive(bool active)
		{
			bool result;
			bool flag = this.Active != active;
			if (flag)
			{
				this.Active = active;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public bool SetVisible(bool visible)
		{
			bool result;
			bool flag = this.Visible != visible;
			if (flag)
			{
				this.Visible = visible;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Writes both names onto Host, which must not be null. It then takes Host.PreferredName as
		/// the alias and reports a change only when that differs from the current alias.
		/// </summary>
		public bool SetNames(string alias, string name)
		{
			this.Host.AliasName = alias;
			this.Host.HostName = name;
			string text = this.Host.PreferredName;
			bool result;
			bool flag = this.AliasName != text;
			if (flag)
			{
				this.AliasName = text;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public void SetRange(DateTime start, DateTime end)
		{
			this.RangeStart = start;
			this.RangeEnd = end;
		}

		private string label = string.Empty;

		private string description = string.Empty;

		private CollectorStatus collectorState;

		private bool pinned;

		private bool locked;

		private IPAddress address;

		public HopSample LatestMeasure;

		public HopSample PriorMeasure;
	}
}
