namespace App.Metrics
{
	// What a session's trace controller (ITraceController) hands out; nothing reads their members yet.

	/// <summary>
	/// The summary of a trace's samples over a span.
	/// </summary>
	public class TraceSummary
	{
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
