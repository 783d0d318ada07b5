/*
 * Draws a scrolling latency history from one HostLatencyTracker into CoreGraphics contexts.
 * DrawBands paints the warn and critical background bands. DrawSampleMarks adds dashed grid lines
 * and one vertical mark per sample for latency, loss and pauses. DrawMinMaxMarkers brackets the
 * tracker's window inside its full recorded range, and DrawLabels writes the time axis. Horizontal
 * sample positions come from the span and step delegates, which DrawSampleMarks reads afresh on
 * each call; vertical scale comes from the settings or from the tracker's latency. The draw
 * methods share no state besides these inputs, so the caller chooses each rect and the drawing
 * order.
 */
using System;
using CoreGraphics;
using CoreText;
using Seldevel.Settings;
using Seldevel.Utils;
using static c.ThemeColors;

namespace Assets
{
    public class LatencyGraph
    {
        /// <summary>
        /// Returns the divisor that turns a sample's TotalCount into an x position; its reciprocal
        /// is also used as the stroke width.
        /// </summary>
        public delegate float SpanProvider();

        /// <summary>
        /// Returns how many snap positions per unit the scroll shift is floored to in
        /// DrawSampleMarks.
        /// </summary>
        public delegate float StepProvider();

        public readonly DisplaySettings settings;
        private Events.HostLatencyTracker series;
        private Native.TextMeasurer font;
        private SpanProvider spanProvider;
        private StepProvider stepProvider;
        private nfloat scaleFactor;
        private nfloat height;

        public Native.TextMeasurer GetFont()
        {
            return this.font;
        }

        public void SetFont(Native.TextMeasurer value)
        {
            this.font = value;
        }

        public SpanProvider GetSpanProvider()
        {
            return this.spanProvider;
        }

        /// <summary>
        /// Called only from the constructor, so the span delegate stays fixed for the life of the
        /// graph.
        /// </summary>
        private void SetSpanProvider(SpanProvider value)
        {
            this.spanProvider = value;
        }

        public StepProvider GetStepProvider()
        {
            return this.stepProvider;
        }

        private void SetStepProvider(StepProvider value)
        {
            this.stepProvider = value;
        }

        public nfloat GetScaleFactor()
        {
            return this.scaleFactor;
        }

        public void SetScaleFactor(nfloat value)
        {
            this.scaleFactor = value;
        }

        /// <summary>
        /// The height of the whole time graph view, as it was last laid out.
        /// </summary>
        public nfloat GetBasicTimeGraphHeight()
        {
            return this.height;
        }

        /// <summary>
        /// The draw methods take their height from their rect argument, not from this stored value.
        /// </summary>
        public void UpdateHeight(nfloat value)
        {
            this.height = value;
        }

        public LatencyGraph(DisplaySettings settings, Events.HostLatencyTracker series, StepProvider stepProvider, SpanProvider spanProvider)
        {
            // The axis label font is 10.5 points and uses StringTable entry 8 as its font name.
            this.SetFont(new Native.TextMeasurer(new CTFont(Resources.StringTable.GetText8(), 10.5f)));
            this.settings = settings;
            this.series = series;
            this.SetStepProvider(stepProvider);
            this.SetSpanProvider(spanProvider);
        }

        public void DrawBands(CGContext context, CGRect rect, StrokePaint colors = null)
        {
            context.SaveState();
            // Full vertical scale in milliseconds is the configured ScaleSampleTimesMS when
            // positive, otherwise the tracker's current latency.
            float scale = this.settings.ScaleSampleTimesMS > 0 ? this.settings.ScaleSampleTimesMS : this.series.GetLatency();
            // Scaling both axes by -1 and then translating by minus the size maps (x, y) to (width
            // - x, height - y). The bands below therefore grow from the corner opposite the
            // context origin.
            context.ScaleCTM(-1f, -1f);
            context.TranslateCTM(-rect.Width, -rect.Height);
            // Each colour falls back to its own theme default when either the paint or that member
            // is null.
            context.SetFillColor(colors?.yk?.ToCGColor() ?? kv.ToCGColor());
            // The base colour covers the whole rect, and the critical band and then the warn band
            // are laid over it. Where warn is below critical, the area below warn shows the warn
            // colour and the strip up to critical keeps the critical colour.
            context.FillRect(rect);
            context.SetFillColor(colors?.yK?.ToCGColor() ?? kw.ToCGColor());
            // Band height is the level's share of the scale. For example, a critical level of 200
            // with a scale of 400 on a 100-point rect gives a 50-point band.
            context.FillRect(new CGRect(0, 0, rect.Width, (nfloat) (this.settings.LatencyLevelCritical / scale) * rect.Height));
            context.SetFillColor(colors?.yj?.ToCGColor() ?? kx.ToCGColor());
            context.FillRect(new CGRect(0, 0, rect.Width, (nfloat) (this.settings.LatencyLevelWarn / scale) * rect.Height));
            context.RestoreState();
        }

        public void DrawMinMaxMarkers(CGContext context, CGRect rect, CGColor color = null)
        {
            // This is the tracker's full recorded range; the window start and the start time are
            // placed as fractions of it.
            var duration = this.series.GetLatestTime() - this.series.GetEarliestTime();
            // A zero range returns early, which also avoids dividing by zero in the fractions
            // below.
            if (duration == TimeSpan.Zero) return;
            // Example: earliest 0 s, latest 100 s and window start 20 s give 0.2, so the first
            // bracket sits a fifth of the way across.
            var firstFraction = (nfloat) ((this.series.GetWindowStart() - this.series.GetEarliestTime()).TotalMilliseconds / duration.TotalMilliseconds);
            var secondFraction = (nfloat) ((this.series.GetStartTime() - this.series.GetEarliestTime()).TotalMilliseconds / duration.TotalMilliseconds);
            var firstX = rect.Width * firstFraction;
            var secondX = rect.Width * secondFraction;
            var y = rect.Height / 2;
            // The midline runs from the left edge to the first bracket and from the second bracket
            // to the right edge, leaving the gap between the brackets open.
            context.MoveTo(0, y);
            context.AddLineToPoint(firstX, y);
            context.MoveTo(secondX, y);
            context.AddLineToPoint(rect.Width, y);
            // Colour and width are set before the single StrokePath at the end, so they apply to
            // every segment in the path, including those added above.
            context.SetStrokeColor(color ?? kC.ToCGColor());
            context.SetLineWidth(0.5f);
            // Each bracket is a vertical line inset 1.5 points at top and bottom. Short diagonal
            // hooks at both ends point left on the first bracket and right on the second.
            context.MoveTo(firstX, 1.5f);
            context.AddLineToPoint(firstX, rect.Height - 1.5f);
            context.MoveTo(firstX - 1.5f, 0);
            context.AddLineToPoint(firstX, 1.5f);
            context.MoveTo(firstX - 1.5f, rect.Height);
            context.AddLineToPoint(firstX, rect.Height - 1.5f);
            context.MoveTo(secondX, 1.5f);
            context.AddLineToPoint(secondX, rect.Height - 1.5f);
            context.MoveTo(secondX + 1.5f, 0);
            context.AddLineToPoint(secondX, 1.5f);
            context.MoveTo(secondX + 1.5f, rect.Height);
            context.AddLineToPoint(secondX, rect.Height - 1.5f);
            context.StrokePath();
        }

        public void DrawSampleMarks(CGContext context, CGRect rect, CGColor latencyColor = null, CGColor gridColor = null, CGColor tickColor = null)
        {
            float span = this.GetSpanProvider()();
            float step = this.GetStepProvider()();
            // Lines are 1/span wide, the distance one unit of TotalCount covers.
            float lineWidth = 1.0f / span;
            // This offset runs from the start time back to its bucket boundary, so it is zero or
            // negative.
            var offset = this.series.GetStartTime().FloorToWholePeriod(this.series.GetBucketTicks()) - this.series.GetStartTime();
            var shift = (float) (offset.Ticks / (double) this.series.GetBucketTicks()) / span;
            // The offset in buckets over span is floored to a multiple of 1/step. Example: half a
            // bucket with span 1 and step 3 gives -0.5, then -1.5, floored to -2, so the shift is
            // -2/3.
            shift *= step;
            shift = (float) Math.Floor((double) shift);
            shift /= step;
            // Antialiasing is switched off before SaveState, so it stays off for the sample marks
            // after RestoreState as well.
            context.SetShouldAntialias(false);
            context.SetAllowsAntialiasing(false);
            context.SaveState();
            var gridPath = new CGPath();
            // BuildAxis supplies the grid levels for this height, and the grid lines are drawn in
            // the untransformed context.
            var window = this.series.BuildAxis(this.settings, (double) (float) rect.Height);
            for (int index = 0; index < window.GetGridLines().Count; index++)
            {
                float level = window.GetGridLines()[index];
                gridPath.MoveToPoint(new CGPoint(0f, level));
                gridPath.AddLineToPoint(new CGPoint(rect.Width, (nfloat) level));
            }

            // This is how many ticks of the tracker's window one horizontal point covers.
            var ticksPerPixel = (long) ((nfloat) this.series.GetWindow().Ticks / rect.Width);
            // The % applies only to the floored point count of the start time, before the negated
            // shift is added. The result ties the 7-on, 7-off dash pattern to where the start time
            // falls.
            var phase = (-1f * shift) + NMath.Floor((nfloat) ((this.series.GetStartTime().FloorToWholePeriod(ticksPerPixel) - this.series.GetEarliestTime()).Ticks / ticksPerPixel)) % 7;
            context.SetLineDash(phase, new nfloat[]
            {
                7,
                7
            });
            context.SetStrokeColor(gridColor ?? kH.ToCGColor());
            context.SetLineWidth(lineWidth);
            context.AddPath(gridPath);
            context.DrawPath(CGPathDrawingMode.Stroke);
            // Restoring here drops the dash pattern, stroke colour and width used for the grid.
            context.RestoreState();
            var samples = this.series.BuildRows();
            // The vertical scale follows the same rule as in DrawBands.
            float scaleSampleTime = this.settings.ScaleSampleTimesMS > 0 ? this.settings.ScaleSampleTimesMS : this.series.GetLatency();
            var fullHeightPath = new CGPath();
            var latencyPath = new CGPath();
            var lossPath = new CGPath();
            foreach (Events.ScanStatistics sample in samples)
            {
                // Samples that are null, inactive or have a Missing minimum latency get no mark at
                // all.
                if (sample != null && sample.IsActive && sample.MinLatency != Caching.FloatComparer.Missing)
                {
                    float x = sample.TotalCount / span;
                    // Paused samples get a full-height tick, stroked first so it lies under the
                    // loss and latency marks.
                    if (sample.IsPaused)
                    {
                        fullHeightPath.MoveToPoint((nfloat) x, 0);
                        fullHeightPath.AddLineToPoint((nfloat) x, rect.Height);
                    }

                    if (sample.MinLatency >= 0.0f)
                    {
                        // Example: min 25 ms, scale 100 ms and height 102 give top 25 and bottom
                        // 27, a 2-point mark. A max of 50 ms then moves top to 50, so the mark
                        // spans from the max position to two points past the min.
                        float top = (float) Math.Round((double) ((nfloat) (sample.MinLatency / scaleSampleTime) * (rect.Height - 2.0f)));
                        float bottom = top + 2.0f;
                        if (!float.IsNaN(sample.MaxLatency))
                        {
                            top = (float) Math.Round((double) ((nfloat) (sample.MaxLatency / scaleSampleTime) * (rect.Height - 2.0f)));
                        }

                        latencyPath.MoveToPoint((nfloat) x, (nfloat) top);
                        latencyPath.AddLineToPoint((nfloat) x, (nfloat) bottom);
                    }

                    if (sample.FailedCount > 0)
                    {
                        // Loss height is the failure rate's share of LostPacketPc; a rate of 25
                        // with LostPacketPc 50 gives half the height. With loss graphing off or
                        // LostPacketPc not positive, the line has zero length.
                        nfloat lossHeight = (this.settings.GraphPacketLoss && this.settings.LostPacketPc > 0) ? (nfloat) (sample.FailureRate / this.settings.LostPacketPc) * rect.Height : 0;
                        lossPath.MoveToPoint((nfloat) x, 0);
                        lossPath.AddLineToPoint((nfloat) x, lossHeight);
                    }
                }
            }

            // After this flip and shift, a path point (x, y) lands at (x + shift + 1, height - y).
            // These transforms stay on the context after the method returns.
            context.ScaleCTM(1f, -1f);
            context.TranslateCTM(shift + 1f, -rect.Height);
            context.AddPath(fullHeightPath);
            context.SetStrokeColor(tickColor ?? kJ.ToCGColor());
            context.SetLineWidth(lineWidth);
            context.StrokePath();
            // Loss marks are stroked only when LostPacketPc is zero or more. Latency marks are
            // stroked last so they sit on top.
            if (this.settings.LostPacketPc >= 0)
            {
                context.AddPath(lossPath);
                context.SetStrokeColor(kK.ToCGColor());
                context.SetLineWidth(lineWidth);
                context.StrokePath();
            }

            context.AddPath(latencyPath);
            context.SetStrokeColor(latencyColor ?? kL.ToCGColor());
            context.SetLineWidth(lineWidth);
            context.StrokePath();
        }

        public void DrawLabels(CGContext context, CGRect rect, CGColor color = null)
        {
            // The presenter lays out the labels itself, using the font's width measure and the
            // rect width in whole points.
            var labels = this.series.GetPresenter().GetLabels(this.GetFont().MeasureWidthValue, (int) rect.Width);
            // Centres the font's cap height vertically in the rect.
            var y = (rect.Height - this.GetFont().CapHeightMetric) / 2;
            foreach (Events.TimeLabel label in labels)
            {
                context.SetFillColor(kE.ToCGColor());
                // This draws a 1-by-4 tick centred on label.X plus its TickOffset, always in a
                // theme colour; only the text colour can be overridden.
                context.FillRect(new CGRect(label.X + label.TickOffset - 0.5, 0.0, 1.0, 4.0));
                this.GetFont().DrawText(context, label.Text, (nfloat) label.X, y, this.GetFont().CapHeightMetric, color ?? kF.ToCGColor());
            }
        }
    }
}
