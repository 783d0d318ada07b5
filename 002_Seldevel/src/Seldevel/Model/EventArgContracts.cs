using System;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// Raised for each finished trace of a collector (and of a summary, through its hosts).
	/// </summary>
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ITraceEventArgs
	{
		[Member(1)]
		string CollectorId { get; set; }
		[Member(2)]
		int HostID { get; set; }
		[Member(3)]
		DateTime TraceDate { get; set; }
		[Member(4)]
		int[] RouteHosts { get; set; }
		/// <summary>Set only when the route changed with this trace.</summary>
		[Member(5)]
		string RouteSignature { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IHostNameResolutionArgs
	{
		[Member(1)]
		string DisplayName { get; set; }
		[Member(2)]
		int HostID { get; set; }
		[Member(3)]
		string AliasName { get; set; }
		[Member(4)]
		string HostName { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface INextTraceStartedEventArgs
	{
		[Member(1)]
		DateTime StartTime { get; set; }
		[Member(2)]
		TimeSpan Duration { get; set; }
		[Member(3)]
		string TraceKey { get; set; }
		[Member(4)]
		int SampleCount { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IBatchTraceCompleteArgs
	{
		[Member(1)]
		string CollectorID { get; set; }
		[Member(2)]
		DateTime TraceDate { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IQualityChangedEvent
	{
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISummaryChangedEventArgs
	{
		[Member(1)]
		ISummary Summary { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IComment
	{
		[Member(1)]
		long CommentID { get; set; }
		[Member(2)]
		DateTime Date { get; set; }
		[Member(3)]
		string Text { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISummaryItem
	{
		[Member(1)]
		string CollectorID { get; set; }
		[Member(2)]
		int HostID { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IHostStatDef
	{
		[Member(1)]
		int StatDefID { get; set; }
		[Member(2)]
		string Name { get; set; }
	}

	/// <summary>
	/// The buckets of one host over a time span, as a collector returns them.
	/// </summary>
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IDataPointBuckets
	{
		[Member(1)]
		System.Collections.Generic.List<IDataPointBucket> Points { get; set; }
		[Member(2)]
		bool MoreDetailAvailable { get; set; }
	}
}
