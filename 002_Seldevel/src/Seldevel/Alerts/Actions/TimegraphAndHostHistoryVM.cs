using System;
using System.Collections.Generic;
using System.Linq;
using Annotations;
using Assets;
using CoreGraphics;
using CoreText;
using ErrorReporting;
using Events;
using NGraphics;
using Seldevel.Model;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// The pictures of a trace view (an alert's attachments, a window's image export): its trace graph (the grid of hops,
	/// or of a summary's targets) and its hosts' time graphs, drawn on canvases through their CoreGraphics context.
	/// </summary>
	public class TimegraphAndHostHistoryVM
	{
		public delegate ICanvas CanvasFactory(double width, double height);

		private const double HeaderHeight = 20;
		private const double RowHeight = 18;
		private const double Padding = 4;

		private readonly SessionBase trace;
		private readonly RouteTraceMonitor history;
		private readonly Native.TextMeasurer font = new Native.TextMeasurer(new CTFont(Resources.StringTable.GetText8(), 11f));

		public TimegraphAndHostHistoryVM(SessionBase trace, RouteTraceMonitor history)
		{
			this.trace = trace;
			this.history = history;
		}

		/// <summary>
		/// The trace graph's height: its header and a row per hop.
		/// </summary>
		public double CalculateAutoGrowHeight()
		{
			return HeaderHeight + RowHeight * (history?.HopCount ?? 0);
		}

		/// <summary>
		/// The trace graph (its columns as the grid shows them, when given) over the shown time graphs, on one canvas made
		/// as tall as they need.
		/// </summary>
		public void RenderImage(double width, double timeGraphHeight, ColumnDefList columns, ColumnDisplayStateView displayStates, CanvasFactory createCanvas, Action<string, object[]> log)
		{
			HostLatencyTracker[] graphs = trace.GetSessionState().GetAll();
			double gridHeight = CalculateAutoGrowHeight();
			CGContext context = ((CGContextCanvas)createCanvas(width, gridHeight + timeGraphHeight * graphs.Length)).Context;
			log?.Invoke(AlertResource.AlertActionTimeAndTracegraphCreatePlatformCanvasDone, new object[] { (trace as CollectorSession)?.GetSessionId(), width, gridHeight + timeGraphHeight * graphs.Length });
			DrawTraceGraph(context, width, columns, displayStates);
			for (int index = 0; index < graphs.Length; index++)
			{
				context.SaveState();
				context.TranslateCTM(0, (nfloat)(gridHeight + timeGraphHeight * index));
				DrawTimeGraph(graphs[index], context, width, timeGraphHeight);
				context.RestoreState();
			}
		}

		/// <summary>
		/// The trace graph alone.
		/// </summary>
		public void RenderImage(IImageCanvas canvas, Size size, ColumnDefList columns, ColumnDisplayStateView displayStates)
		{
			DrawTraceGraph(((CGContextCanvas)canvas).Context, size.Width, columns, displayStates);
		}

		/// <summary>
		/// One host's time graph alone.
		/// </summary>
		public void RenderImage(HostLatencyTracker timegraph, IImageCanvas canvas, Size size)
		{
			DrawTimeGraph(timegraph, ((CGContextCanvas)canvas).Context, size.Width, size.Height);
		}

		private void DrawTimeGraph(HostLatencyTracker graph, CGContext context, double width, double height)
		{
			LatencyGraph drawing = new LatencyGraph(trace.Display, graph, () => 1f, () => 1f);
			CGRect plot = new CGRect(0, 0, width, height - HeaderHeight);
			drawing.DrawBands(context, plot);
			drawing.DrawSampleMarks(context, plot);
			context.SaveState();
			context.TranslateCTM(0, plot.Height);
			drawing.DrawLabels(context, new CGRect(0, 0, width, HeaderHeight));
			context.RestoreState();
		}

		/// <summary>
		/// A header of the visible columns' captions and a row per hop: its texts, and its latency graph in the graph
		/// column, which takes the width the others leave. Display states give the columns' order, widths and hidden ones.
		/// </summary>
		private void DrawTraceGraph(CGContext context, double width, ColumnDefList columns, ColumnDisplayStateView displayStates)
		{
			List<ColumnDef> visible = columns.Where(def => def.Visible).ToList();
			if (displayStates != null)
			{
				visible = displayStates.Where(state => !state.Hidden).OrderBy(state => state.Index).Select(state => columns.GetByName(state.ColDefName)?.Clone()).Where(def => def != null).ToList();
				foreach (ColumnDef def in visible)
					def.Width = (float)displayStates.First(state => state.ColDefName == def.Name).Width;
			}
			double graphWidth = Math.Max(0, width - visible.Where(def => !(def is GraphColumnDef)).Sum(def => def.Width));
			double y = 0;
			DrawRow(context, visible, graphWidth, y, def => def.Caption, null);
			foreach (RouteHostEntry hop in history.GetHops().ToList())
			{
				y += RowHeight;
				DrawRow(context, visible, graphWidth, y, def => def.GetDisplayText(hop), rect =>
				{
					LatencyGraphRenderer renderer = new LatencyGraphRenderer(() => { });
					renderer.SetZoomFactor(history.SampleScale);
					renderer.SetIsActive(hop.Reachable);
					renderer.SetCurrentLatency(hop.AverageLatency);
					renderer.SetPeakLatency(hop.CurrentLatency);
					renderer.SetMinLatency(hop.MinLatency);
					renderer.SetMaxLatency(hop.MaxLatency);
					renderer.SetPacketLoss(hop.LossPercent);
					renderer.SetFirstMarker(hop.LatestMeasure);
					renderer.SetSecondMarker(hop.PriorMeasure);
					context.SaveState();
					context.TranslateCTM(rect.X, rect.Y);
					renderer.Draw(false, context, new CGRect(0, 0, rect.Width, rect.Height), trace.Display);
					context.RestoreState();
				});
			}
		}

		private void DrawRow(CGContext context, List<ColumnDef> columns, double graphWidth, double y, Func<ColumnDef, string> text, Action<CGRect> drawGraph)
		{
			double x = 0;
			foreach (ColumnDef def in columns)
			{
				double columnWidth = def is GraphColumnDef ? graphWidth : def.Width;
				string value = text(def) ?? string.Empty;
				if (def is GraphColumnDef && drawGraph != null)
					drawGraph(new CGRect(x, y, columnWidth, RowHeight));
				else if (def.Align == ColumnAlignment.Right)
					font.DrawRightAligned(context, value, (nfloat)(x + columnWidth - Padding), (nfloat)(y + Padding));
				else
					font.DrawText(context, value, (nfloat)(x + Padding), (nfloat)(y + Padding));
				x += columnWidth;
			}
		}
	}
}
