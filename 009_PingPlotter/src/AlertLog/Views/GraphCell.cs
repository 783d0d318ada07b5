/*
 * Draws a latency graph for one route-host row in place of text, as a fixed 18-point-high cell.
 * UpdateRow first lets the base class refresh its text, then copies the entry's latency, loss,
 * marker, timestamp and index values into a renderer that the cell owns. DrawRect clears the cell
 * and has that renderer draw into an 18-point band, using the row's display options and paints for
 * the current appearance. The renderer gets a callback that marks the cell for redraw. IsFlipped
 * is true, so y grows downward from the top edge.
 */
using System;

using AppKit;
using CoreGraphics;

using Seldevel.Model;

using Controls;
using a;
using c;

namespace AlertLog.Views
{
    public class GraphCell : GridTextCell
    {
        /// <summary>
        /// Created once in the constructor and never replaced. The `new` GetColumn below hides
        /// GridTextCell.GetColumn only for callers typed as GraphCell, so base-class code such as
        /// GridTextCell.UpdateRow still gets the ColumnDef.
        /// </summary>
        private Assets.LatencyGraphRenderer renderer;
        public override bool IsFlipped => true;

        private GridType gridType;

        public new Assets.LatencyGraphRenderer GetColumn() => renderer;
        private void SetRenderer(Assets.LatencyGraphRenderer value) => renderer = value;

        /// <summary>
        /// Both paint getters are called on every DrawRect, so the paints follow appearance changes
        /// without any cached state.
        /// </summary>
        private ThemeColors.StrokePaint GetStrokePaint() => ThemeColors.h(AppearanceMonitor.GetAppearanceState());

        private ThemeColors.FillPaint GetFillPaint() => ThemeColors.c(AppearanceMonitor.GetAppearanceState());

        public GraphCell(
            GridType grid
            ,GridRowView row
            ,ColumnDef def
        ) : base(row, def)
        {
            gridType = grid;

            // The renderer calls HandleIconImageChanged whenever it needs the cell repainted.
            SetRenderer(new Assets.LatencyGraphRenderer(HandleIconImageChanged));

            // Equal min and max heights pin the cell at 18 points. The zero width sets no lower
            // bound on width.
            CGSize size = new CGSize(0, (nfloat)18f);
            MinSize = size;
            MaxSize = size;
        }

        public override void UpdateRow(Events.RouteHostEntry subject)
        {
            // Must run first: it stores the entry and updates the text storage through the base
            // ColumnDef, and the renderer setters below only feed the graph.
            base.UpdateRow(subject);
            GetColumn().SetCurrentLatency(subject.AverageLatency);
            GetColumn().SetPeakLatency(subject.CurrentLatency);
            GetColumn().SetMinLatency(subject.MinLatency);
            GetColumn().SetMaxLatency(subject.MaxLatency);
            GetColumn().SetZoomFactor(subject.Score);
            GetColumn().SetIsActive(subject.Reachable);
            GetColumn().SetAlwaysShowLoss(subject.Responding);
            GetColumn().SetIsHighlighted(subject.Visible);
            GetColumn().SetFirstMarker(subject.LatestMeasure);
            GetColumn().SetSecondMarker(subject.PriorMeasure);
            GetColumn().SetPacketLoss(subject.LossPercent);
            GetColumn().SetTimestamp(subject.RangeEnd.Ticks);
            GetColumn().SetSelectedIndex(subject.Index);
        }

        public override void DrawRect(CGRect rect)
        {
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SetFillColor(NSColor.Clear.CGColor);
            context.FillRect(rect);
            // The draw rect is copied and its height forced to 18, so the graph keeps the same
            // band in a 19-point single-target row.
            var managedRealHeightWTF = rect;
            managedRealHeightWTF.Height = (nfloat)18f;
            // The first argument is true only for SingleTarget grids.
            GetColumn().Draw(gridType == GridType.SingleTarget, context, managedRealHeightWTF, rowView.DisplayOptions, GetStrokePaint(), GetFillPaint());
        }

        private void HandleIconImageChanged()
        {
            // Only flags the view. AppKit repaints it on its next display pass.
            NeedsDisplay = true;
        }
    }
}
