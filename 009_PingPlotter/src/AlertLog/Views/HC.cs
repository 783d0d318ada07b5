using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ErrorReporting;

// The stack traces of the program's threads for a crash report.
public static class HC
{
	/// <summary>
	/// The stack of each thread that can be read, by thread: .NET reads the calling thread's only.
	/// </summary>
	public static Dictionary<string, string[]> a()
	{
		Thread thread = Thread.CurrentThread;
		return new Dictionary<string, string[]>
		{
			{ thread.ManagedThreadId + " " + (thread.Name ?? string.Empty), ExceptionExtensions.ExpandStackTraces(new StackTrace(true)) }
		};
	}
}
