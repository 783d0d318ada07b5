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
using static c.ThemeColors;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// The pictures an alert attaches: the trace graph (the hop grid of a trace view) and its hosts' time graphs, drawn
	/// on image canvases through their CoreGraphics context.
	/// </summary>
	public class TimegraphAndHostHistoryVM
	{
		private const double HeaderHeight = 20;
		private const double RowHeight = 18;
		private const double Padding = 4;

		private readonly CollectorSession trace;
		private readonly RouteTraceMonitor history;
		private readonly Native.TextMeasurer font = new Native.TextMeasurer(new CTFont(Resources.StringTable.GetText8(), 11f));

		public TimegraphAndHostHistoryVM(CollectorSession trace, RouteTraceMonitor history)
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
		/// The trace graph over the time graphs of the trace's hosts, on one canvas made as tall as they need.
		/// </summary>
		public void RenderImage(double width, double timeGraphHeight, ColumnDefList columns, StrokePaint colors, Func<double, double, ICanvas> createCanvas, Action<string, object[]> log)
		{
			List<HostLatencyTracker> graphs = trace.GetSessionState().GetHosts().Select(trace.GetHostTraceInfo).ToList();
			double gridHeight = CalculateAutoGrowHeight();
			CGContext context = ((CGContextCanvas)createCanvas(width, gridHeight + timeGraphHeight * graphs.Count)).Context;
			log?.Invoke(AlertResource.AlertActionTimeAndTracegraphCreatePlatformCanvasDone, new object[] { trace.GetCollector().SessionID, width, gridHeight + timeGraphHeight * graphs.Count });
			DrawTraceGraph(context, width, columns, colors);
			for (int index = 0; index < graphs.Count; index++)
			{
				context.SaveState();
				context.TranslateCTM(0, (nfloat)(gridHeight + timeGraphHeight * index));
				DrawTimeGraph(graphs[index], context, width, timeGraphHeight, colors);
				context.RestoreState();
			}
		}

		/// <summary>
		/// The trace graph alone.
		/// </summary>
		public void RenderImage(IImageCanvas canvas, Size size, ColumnDefList columns, StrokePaint colors)
		{
			DrawTraceGraph(((CGContextCanvas)canvas).Context, size.Width, columns, colors);
		}

		/// <summary>
		/// One host's time graph alone.
		/// </summary>
		public void RenderImage(HostLatencyTracker timegraph, IImageCanvas canvas, Size size)
		{
			DrawTimeGraph(timegraph, ((CGContextCanvas)canvas).Context, size.Width, size.Height, null);
		}

		private void DrawTimeGraph(HostLatencyTracker graph, CGContext context, double width, double height, StrokePaint colors)
		{
			LatencyGraph drawing = new LatencyGraph(trace.Display, graph, () => 1f, () => 1f);
			CGRect plot = new CGRect(0, 0, width, height - HeaderHeight);
			drawing.DrawBands(context, plot, colors);
			drawing.DrawSampleMarks(context, plot);
			context.SaveState();
			context.TranslateCTM(0, plot.Height);
			drawing.DrawLabels(context, new CGRect(0, 0, width, HeaderHeight));
			context.RestoreState();
		}

		/// <summary>
		/// A header of the visible columns' captions and a row per hop: its texts, and its latency graph in the graph
		/// column, which takes the width the others leave.
		/// </summary>
		private void DrawTraceGraph(CGContext context, double width, ColumnDefList columns, StrokePaint colors)
		{
			List<ColumnDef> visible = columns.Where(def => def.Visible).ToList();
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
					renderer.Draw(false, context, new CGRect(0, 0, rect.Width, rect.Height), trace.Display, colors);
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
