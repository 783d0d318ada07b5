namespace App.Metrics
{
	// What a session's trace controller (ITraceController) hands out; nothing reads their members yet.

	/// <summary>
	/// The summary of a trace's samples over a span: a host's bucket of its session.
	/// </summary>
	public class TraceSummary
	{
		public string SessionID { get; set; }
		public int HostID { get; set; }
		public System.DateTime Start { get; set; }
		public Seldevel.Model.IDataPointBucket Bucket { get; set; }
	}

	/// <summary>
	/// A report on sample sets of a host at a time.
	/// </summary>
	public class TraceReport
	{
	}

	/// <summary>
	/// The state a trace controller keeps of its trace.
	/// </summary>
	public class TraceState
	{
	}
}
