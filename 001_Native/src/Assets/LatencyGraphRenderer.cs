/*
 * Draws a compact horizontal latency gauge. It shows warn and critical bands along x, an optional
 * packet-loss bar, a min-max range line, a circle at the current latency and a cross at the peak.
 * On top of these it draws either a vertical cursor through the circle or a line from the first
 * marker through the current point to the second marker. Callers push values through the setters,
 * and each setter calls onChanged only when the stored value actually changes, so the owner knows
 * to redraw. Draw reads that stored state, paints everything in one pass and disposes the context
 * it was given.
 */
using System;
using CoreGraphics;
using CoreText;
using Seldevel.Settings;
using static c.ThemeColors;

namespace Assets
{
    public class LatencyGraphRenderer
    {
        /// <summary>
        /// Built once per instance and filled over the whole rect while highlighted.
        /// </summary>
        private readonly CGColor highlightColor = kJ.ToCGColor();
        private float currentLatency;
        private Events.HopSample firstMarker;
        private Events.HopSample secondMarker;
        private bool isActive;
        private bool alwaysShowLoss;
        private long timestamp;
        private float peakLatency;
        private float minLatency;
        private float maxLatency;
        private float zoomFactor;
        private bool isHighlighted;
        private float packetLoss;
        private int selectedIndex;
        private const float CrossInset = 0.0f;
        /// <summary>
        /// The marker square is 40% of the rect height.
        /// </summary>
        private const float MarkerHeightRatio = 0.4f;
        /// <summary>
        /// Upper bound, in points, on the current-latency circle's diameter.
        /// </summary>
        private const float MaxCircleSize = 30.0f;
        private const float MarkerLineWidth = 1.4f;
        private const float CrossOffset = 0.0f;
        /// <summary>
        /// Every setter invokes this on a change without a null check, so a null constructor
        /// argument makes the first change throw.
        /// </summary>
        private Action onChanged;
        private static Native.TextMeasurer labelFont = new Native.TextMeasurer(new CTFont(Resources.StringTable.GetText8(), 16f));

        /// <summary>
        /// The comparison is plain !=, and NaN never equals itself, so storing NaN over NaN still
        /// counts as a change and calls onChanged.
        /// </summary>
        private void Update(ref float field, float value)
        {
            if (field != value)
            {
                field = value;
                this.onChanged();
            }
        }

        private void Update(ref long field, long value)
        {
            if (field != value)
            {
                field = value;
                this.onChanged();
            }
        }

        private void Update(ref int field, int value)
        {
            if (field != value)
            {
                field = value;
                this.onChanged();
            }
        }

        public void SetCurrentLatency(float value)
        {
            this.Update(ref this.currentLatency, value);
        }

        public void SetFirstMarker(Events.HopSample value)
        {
            // A value that HopSample.AreEqual judges equal within RouteTraceMonitor.Epsilon is
            // ignored, and the stored object is kept.
            if (Events.HopSample.AreEqual(this.firstMarker, value, Events.RouteTraceMonitor.Epsilon))
                return;
            this.firstMarker = value;
            this.onChanged();
        }

        public void SetSecondMarker(Events.HopSample value)
        {
            if (Events.HopSample.AreEqual(this.secondMarker, value, Events.RouteTraceMonitor.Epsilon))
                return;
            this.secondMarker = value;
            this.onChanged();
        }

        public void SetIsActive(bool value)
        {
            if (this.isActive == value)
                return;
            this.isActive = value;
            this.onChanged();
        }

        public void SetAlwaysShowLoss(bool value)
        {
            if (this.alwaysShowLoss == value)
                return;
            this.alwaysShowLoss = value;
            this.onChanged();
        }

        public void SetTimestamp(long value)
        {
            this.Update(ref this.timestamp, value);
        }

        public void SetPeakLatency(float value)
        {
            this.Update(ref this.peakLatency, value);
        }

        public void SetMinLatency(float value)
        {
            this.Update(ref this.minLatency, value);
        }

        public void SetMaxLatency(float value)
        {
            this.Update(ref this.maxLatency, value);
        }

        public void SetZoomFactor(float value)
        {
            this.Update(ref this.zoomFactor, value);
        }

        public void SetIsHighlighted(bool value)
        {
            if (this.isHighlighted == value)
                return;
            this.isHighlighted = value;
            this.onChanged();
        }

        public void SetPacketLoss(float value)
        {
            this.Update(ref this.packetLoss, value);
        }

        public void SetSelectedIndex(int value)
        {
            this.Update(ref this.selectedIndex, value);
        }

        public LatencyGraphRenderer(Action onChanged)
        {
            this.onChanged = onChanged;
        }

        public void Draw(
            bool drawCursor,
            CGContext context,
            CGRect rect,
            DisplaySettings settings,
            StrokePaint overrides = null,
            FillPaint extras = null)
        {
            // Example: a zoomFactor of 0 or NaN falls back to 1, and any positive
            // ScaleSampleTimesMS, say 250, replaces the zoom factor outright.
            var scale = this.zoomFactor;
            if (scale == 0.0f || float.IsNaN(scale))
                scale = 1f;
            if (settings.ScaleSampleTimesMS > 0)
                scale = settings.ScaleSampleTimesMS;
            // Unlike LatencyGraph, the bands here run along x. Critical and then warn are filled
            // from the left edge over the base colour, each as its level's share of scale times
            // the width.
            context.SetFillColor((overrides?.yk ?? KW).ToCGColor());
            context.FillRect(rect);
            context.SetFillColor((overrides?.yK ?? Kv).ToCGColor());
            context.FillRect(new CGRect(0.0f, 0.0f, (nfloat) (settings.LatencyLevelCritical / scale) * rect.Width, rect.Height));
            context.SetFillColor((overrides?.yj ?? KV).ToCGColor());
            context.FillRect(new CGRect(0.0f, 0.0f, (nfloat) (settings.LatencyLevelWarn / scale) * rect.Width, rect.Height));
            // Highlighting covers the whole rect in one colour and suppresses the loss bar below.
            if (this.isHighlighted)
            {
                context.SetFillColor(this.highlightColor);
                context.FillRect(rect);
            }

            if (!this.isHighlighted)
            {
                // The loss bar shows when active and the raw zoomFactor field is exactly 0, not
                // the fallback scale. It also shows when active with positive loss that is under
                // 100 or allowed by alwaysShowLoss.
                if (this.isActive && this.zoomFactor == 0f
                    || this.isActive && !float.IsNaN(this.packetLoss) && this.packetLoss > 0f && (this.alwaysShowLoss || this.packetLoss < 100f))
                {
                    context.SetFillColor((extras?.B() ?? Kw).ToCGColor());
                    // The width share is loss over LostPacketPc, or 0 when loss graphing is off or
                    // LostPacketPc is not positive. For example, loss 10 with LostPacketPc 40
                    // fills a quarter of the width.
                    var lossFraction = !settings.GraphPacketLoss || settings.LostPacketPc <= 0 ? 0.0f : this.packetLoss / settings.LostPacketPc;
                    // The bar is inset 2 points at top and bottom, and its 1-point outline is
                    // drawn one point inside the filled area.
                    var lossRect = new CGRect(0.0f, 2f, (nfloat) lossFraction * rect.Width, rect.Height - 4f);
                    context.FillRect(lossRect);
                    context.SetStrokeColor((extras?.b() ?? Kx).ToCGColor());
                    context.StrokeRectWithWidth(lossRect.Inset(1f, 1f), 1f);
                    context.SaveState();
                    context.ClipToRect(lossRect);
                    context.RestoreState();
                }
            }

            var centerY = rect.Height / 2f;
            // Example: a 50 by 220 rect gives halfMarker 10, markerSize 20, trackWidth 200 and
            // circleSize 20. A latency equal to scale then puts the marker square flush with the
            // right edge.
            var halfMarker = rect.Height * MarkerHeightRatio / 2f;
            var markerSize = halfMarker * 2f;
            var trackWidth = rect.Width - markerSize;
            var circleSize = NMath.Min(markerSize, (nfloat) MaxCircleSize);
            // The range line needs the setting, both ends non-NaN and not both ends zero.
            if (settings.DrawLineToShowMinMaxRange && !float.IsNaN(this.minLatency) && !float.IsNaN(this.maxLatency))
            {
                if (this.minLatency != 0.0f || this.maxLatency != 0.0f)
                {
                    // Each end tick reaches 0.8 of halfMarker above and below centre, at
                    // trackWidth times value over scale plus that length. A centre line joins the
                    // two ticks.
                    var tickHalf = halfMarker * 0.8f;
                    var minX = trackWidth * (nfloat) (this.minLatency / scale) + tickHalf;
                    context.MoveTo(minX, centerY - tickHalf);
                    context.AddLineToPoint(trackWidth * (nfloat) (this.minLatency / scale) + tickHalf, centerY + tickHalf);
                    var maxX = trackWidth * (nfloat) (this.maxLatency / scale) + tickHalf;
                    context.MoveTo(maxX, centerY - tickHalf);
                    context.AddLineToPoint(trackWidth * (nfloat) (this.maxLatency / scale) + tickHalf, centerY + tickHalf);
                    context.MoveTo(minX, centerY);
                    context.AddLineToPoint(maxX, centerY);
                    context.SetStrokeColor((extras?.C() ?? kC).ToCGColor());
                    // Drawing consumes the current path, so the paths built later start fresh.
                    context.DrawPath(CGPathDrawingMode.Stroke);
                }
            }

            if (!float.IsNaN(this.currentLatency))
            {
                // The circle sits in a markerSize square whose left edge is at trackWidth times
                // current over scale, and the inset centres the capped circle inside it. For
                // example, height 100 gives a 40-point square, a 30-point circle and an inset of
                // 5.
                var origin = new CGPoint(trackWidth * (nfloat) (this.currentLatency / scale), centerY - halfMarker);
                var inset = (markerSize - circleSize) / 2f;
                var circleOrigin = new CGPoint(origin.X + inset, origin.Y + inset);
                context.SetLineWidth(MarkerLineWidth);
                context.SetStrokeColor((extras?.A() ?? Ky).ToCGColor());
                context.StrokeEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
            }

            // The peak cross fills a square of the same size, placed by peak latency; a peak that
            // is zero, negative or NaN draws nothing.
            if (!float.IsNaN(this.peakLatency) && this.peakLatency > 0.0f)
            {
                var crossX = trackWidth * (nfloat) (this.peakLatency / scale) + CrossOffset;
                var crossY = centerY - halfMarker + CrossOffset;
                var crossPath = new CGPath();
                crossPath.MoveToPoint(crossX, crossY);
                crossPath.AddLineToPoint(crossX + markerSize - CrossInset, crossY + markerSize - CrossInset);
                crossPath.MoveToPoint(crossX, crossY + markerSize - CrossInset);
                crossPath.AddLineToPoint(crossX + markerSize - CrossInset, crossY);
                context.SetLineWidth(MarkerLineWidth);
                context.SetStrokeColor((extras?.a() ?? KZ).ToCGColor());
                context.AddPath(crossPath);
                context.DrawPath(CGPathDrawingMode.Stroke);
            }

            // RestoreState below undoes the clip added here, so the clip limits only the cursor or
            // marker line.
            context.SaveState();
            if (drawCursor)
            {
                if (!float.IsNaN(this.currentLatency))
                {
                    var origin = new CGPoint(trackWidth * (nfloat) (this.currentLatency / scale), centerY - halfMarker);
                    var inset = (markerSize - circleSize) / 2f;
                    var circleOrigin = new CGPoint(origin.X + inset, origin.Y + inset);
                    context.AddEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
                    // Clipping even-odd to the rect plus the circle leaves everything except the
                    // circle drawable, so the line does not cross the circle's interior. Clipping
                    // also clears the current path, so the line below starts a new one.
                    context.AddRect(rect);
                    context.EOClip();
                    var cursorX = origin.X + circleSize / 2f;
                    context.MoveTo(cursorX, 0.0f);
                    context.AddLineToPoint(cursorX, rect.Height);
                }
            }
            else
            {
                if (!float.IsNaN(this.currentLatency))
                {
                    var origin = new CGPoint(trackWidth * (nfloat) (this.currentLatency / scale), centerY - halfMarker);
                    var inset = (markerSize - circleSize) / 2f;
                    var circleOrigin = new CGPoint(origin.X + inset, origin.Y + inset);
                    context.AddEllipseInRect(new CGRect(circleOrigin, new CGSize(circleSize, circleSize)));
                    context.AddRect(rect);
                    context.EOClip();
                }

                var hasPoint = false;
                if (this.firstMarker != null)
                {
                    // The first marker sits Hops rect heights above centre and the second the same
                    // distance below, each at its latency position plus halfMarker.
                    var markerX = trackWidth * (nfloat) (this.firstMarker.Milliseconds / scale) + halfMarker;
                    var markerY = -1f * rect.Height * (nfloat) this.firstMarker.Hops + centerY;
                    context.MoveTo(markerX, markerY);
                    hasPoint = true;
                }

                if (!float.IsNaN(this.currentLatency))
                {
                    // The current point is at centre height, and a zero latency goes straight to
                    // halfMarker.
                    var pointX = this.currentLatency == 0.0f
                        ? halfMarker
                        : trackWidth * (nfloat) (this.currentLatency / scale) + halfMarker;
                    var pointY = centerY;
                    // Each point extends the line if an earlier point exists and otherwise starts
                    // it, so a missing marker or NaN latency is simply skipped.
                    if (hasPoint)
                        context.AddLineToPoint(pointX, pointY);
                    else
                        context.MoveTo(pointX, pointY);
                    hasPoint = true;
                }

                if (this.secondMarker != null)
                {
                    var markerX = trackWidth * (nfloat) (this.secondMarker.Milliseconds / scale) + halfMarker;
                    var markerY = rect.Height * (nfloat) this.secondMarker.Hops + centerY;
                    if (hasPoint)
                        context.AddLineToPoint(markerX, markerY);
                    else
                        context.MoveTo(markerX, markerY);
                }
            }

            // One stroke in the circle's colour and width finishes whichever line was built.
            context.SetLineWidth(MarkerLineWidth);
            context.SetStrokeColor((extras?.A() ?? Ky).ToCGColor());
            context.DrawPath(CGPathDrawingMode.Stroke);
            context.RestoreState();
            // The context is disposed here, so the caller cannot keep drawing with it after Draw
            // returns.
            context.Dispose();
        }
    }
}
