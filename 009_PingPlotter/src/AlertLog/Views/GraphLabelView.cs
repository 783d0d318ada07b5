/*
 * Draws the value labels for a latency graph's grid lines. It paints the theme's bands over the
 * view, asks the model for an axis fitted to the view height and display settings, and then draws
 * one label beside each grid line.
 */
using System;

using CoreGraphics;

namespace AlertLog.Views
{
    public class GraphLabelView : Controls.GraphViewBase
    {
        public GraphLabelView(Controls.TimeGraphContainerView owner, Events.HostLatencyTracker model, Assets.LatencyGraph renderer) : base(owner, model, renderer)
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                var d = AppKit.NSGraphicsContext.CurrentContext.GraphicsPort;

                GraphRenderer.DrawBands(d, Bounds, c.ThemeColors.h(AppearanceMonitor.GetAppearanceState()));

                var f = float.NaN;

                Events.HostLatencyTracker n = GraphModel;
                Seldevel.Settings.DisplaySettings o = GraphRenderer.settings;

                CoreGraphics.CGRect i = Bounds;

                var k = n.BuildAxis(o, (float)i.Height);
                {
                    for (var j = 0; j < k.GetGridLines().Count; j++)
                    {
                        var s = string.Format(k.GetUnit(), (j + 1) * k.GetGridStep()) + App.Platform.StringTable.aU();

                        var t = GraphRenderer.GetFont().Measure(s);

                        // The view is flipped, so adding 2 puts each label 2 points below its grid
                        // line.
                        f = k.GetGridLines()[j] + 2;

                        GraphRenderer.GetFont().DrawRightAligned(d, s, t.Width + 5, f, GraphRenderer.GetFont().CapHeightMetric, Assets.CoreColorExtensions.ToCGColor(c.ThemeColors.f(AppearanceMonitor.GetAppearanceState())));
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                // Only cancellation is reported through the dialog; any other exception propagates
                // out of DrawRect.
                Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
            }
        }
    }
}
