/*
 * Holds the trace and summary window details as two arrays. Both start out empty, so a layout
 * where nothing has been set reads as having no windows.
 */
using Seldevel.ViewModel;

namespace PingPlotter.Mac
{
	[System.Reflection.Obfuscation (ApplyToMembers = true)]
	public class WindowStatesLayout
	{
		public TraceWindowDetails [] TraceWindows {
			get {return traceWindows;}
			set {traceWindows = value;}
		}TraceWindowDetails [] traceWindows = new TraceWindowDetails[0];

		public SummaryWindowDetails [] SummaryWindows {
			get {return summaryWindows;}
			set {summaryWindows = value;}
		}SummaryWindowDetails [] summaryWindows = new SummaryWindowDetails [0];
	}
}
