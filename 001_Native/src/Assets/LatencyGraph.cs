using System;
using CoreGraphics;
using CoreText;
using Seldevel.Settings;
using Seldevel.Utils;
using static c.Palette;

namespace Assets
{
    public class LatencyGraph
    {
        public delegate float SpanProvider();

        public delegate float StepProvider();

        public readonly DisplaySettings settings;
        private a.LatencySeries series;
        private Native.TextMeasurer font;
        private SpanProvider spanProvider;
        private StepProvider stepProvider;
        private nfloat scaleFactor;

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

        public LatencyGraph(DisplaySettings settings, a.LatencySeries series, StepProvider stepProvider, SpanProvider spanProvider)
        {
            this.SetFont(new Native.TextMeasurer(new CTFont(Resources.StringTable.GetText8(), 10.5f)));
            this.settings = settings;
            this.series = series;
            this.SetStepProvider(stepProvider);
            this.SetSpanProvider(spanProvider);
        }

        public void DrawBands(CGContext context, CGRect rect, PaletteOverride colors = null)
        {
            context.SaveState();
            float scale = this.settings.ScaleSampleTimesMS > 0 ? this.settings.ScaleSampleTimesMS : this.series.N();
            context.ScaleCTM(-1f, -1f);
            context.TranslateCTM(-rect.Width, -rect.Height);
            context.SetFillColor(colors?.yk?.ToCGColor() ?? kv.ToCGColor());
            context.FillRect(rect);
            context.SetFillColor(colors?.yK?.ToCGColor() ?? kw.ToCGColor());
            context.FillRect(new CGRect(0, 0, rect.Width, (nfloat) (this.settings.LatencyLevelCritical / scale) * rect.Height));
            context.SetFillColor(colors?.yj?.ToCGColor() ?? kx.ToCGColor());
            context.FillRect(new CGRect(0, 0, rect.Width, (nfloat) (this.settings.LatencyLevelWarn / scale) * rect.Height));
            context.RestoreState();
        }

        public void DrawMinMaxMarkers(CGContext context, CGRect rect, CGColor color = null)
        {
            var duration = this.series.l() - this.series.L();
            if (duration == TimeSpan.Zero) return;
            var firstFraction = (nfloat) ((this.series.k() - this.series.L()).TotalMilliseconds / duration.TotalMilliseconds);
            var secondFraction = (nfloat) ((this.series.I() - this.series.L()).TotalMilliseconds / duration.TotalMilliseconds);
            var firstX = rect.Width * firstFraction;
            var secondX = rect.Width * secondFraction;
            var y = rect.Height / 2;
            context.MoveTo(0, y);
            context.AddLineToPoint(firstX, y);
            context.MoveTo(secondX, y);
            context.AddLineToPoint(rect.Width, y);
            context.SetStrokeColor(color ?? kC.ToCGColor());
            context.SetLineWidth(0.5f);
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
            float lineWidth = 1.0f / span;
            var offset = this.series.I().FloorToWholePeriod(this.series.m()) - this.series.I();
            var shift = (float) (offset.Ticks / (double) this.series.m()) / span;
            shift *= step;
            shift = (float) Math.Floor((double) shift);
            shift /= step;
            context.SetShouldAntialias(false);
            context.SetAllowsAntialiasing(false);
            context.SaveState();
            var gridPath = new CGPath();
            var window = this.series.A(this.settings, (double) (float) rect.Height);
            for (int index = 0; index < window.A().Count; index++)
            {
                float level = window.A()[index];
                gridPath.MoveToPoint(new CGPoint(0f, level));
                gridPath.AddLineToPoint(new CGPoint(rect.Width, (nfloat) level));
            }

            var ticksPerPixel = (long) ((nfloat) this.series.h().Ticks / rect.Width);
            var phase = (-1f * shift) + NMath.Floor((nfloat) ((this.series.I().FloorToWholePeriod(ticksPerPixel) - this.series.L()).Ticks / ticksPerPixel)) % 7;
            context.SetLineDash(phase, new nfloat[]
            {
                7,
                7
            });
            context.SetStrokeColor(gridColor ?? kH.ToCGColor());
            context.SetLineWidth(lineWidth);
            context.AddPath(gridPath);
            context.DrawPath(CGPathDrawingMode.Stroke);
            context.RestoreState();
            var samples = this.series.T();
            float scaleSampleTime = this.settings.ScaleSampleTimesMS > 0 ? this.settings.ScaleSampleTimesMS : this.series.N();
            var fullHeightPath = new CGPath();
            var latencyPath = new CGPath();
            var lossPath = new CGPath();
            foreach (a.LatencySample sample in samples)
            {
                if (sample != null && sample.CA && sample.a() != c.ColorKind.KJ)
                {
                    float x = sample.A() / span;
                    if (sample.g())
                    {
                        fullHeightPath.MoveToPoint((nfloat) x, 0);
                        fullHeightPath.AddLineToPoint((nfloat) x, rect.Height);
                    }

                    if (sample.a() >= 0.0f)
                    {
                        float top = (float) Math.Round((double) ((nfloat) (sample.a() / scaleSampleTime) * (rect.Height - 2.0f)));
                        float bottom = top + 2.0f;
                        if (!float.IsNaN(sample.B()))
                        {
                            top = (float) Math.Round((double) ((nfloat) (sample.B() / scaleSampleTime) * (rect.Height - 2.0f)));
                        }

                        latencyPath.MoveToPoint((nfloat) x, (nfloat) top);
                        latencyPath.AddLineToPoint((nfloat) x, (nfloat) bottom);
                    }

                    if (sample.h())
                    {
                        nfloat lossHeight = (this.settings.GraphPacketLoss && this.settings.LostPacketPc > 0) ? (nfloat) (sample.i() / this.settings.LostPacketPc) * rect.Height : 0;
                        lossPath.MoveToPoint((nfloat) x, 0);
                        lossPath.AddLineToPoint((nfloat) x, lossHeight);
                    }
                }
            }

            context.ScaleCTM(1f, -1f);
            context.TranslateCTM(shift + 1f, -rect.Height);
            context.AddPath(fullHeightPath);
            context.SetStrokeColor(tickColor ?? kJ.ToCGColor());
            context.SetLineWidth(lineWidth);
            context.StrokePath();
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
            var labels = this.series.A().A(this.GetFont().MeasureWidthValue, (int) rect.Width);
            var y = (rect.Height - this.GetFont().CapHeightMetric()) / 2;
            foreach (a.TimeLabel label in labels)
            {
                context.SetFillColor(kE.ToCGColor());
                context.FillRect(new CGRect(label.a() + label.B() - 0.5, 0.0, 1.0, 4.0));
                this.GetFont().DrawText(context, label.A(), (nfloat) label.a(), y, this.GetFont().CapHeightMetric(), color ?? kF.ToCGColor());
            }
        }
    }
}
