using System;

using CoreGraphics;

namespace AlertLog.Views
{
    public class GraphLabelView : Controls.GraphViewBase
    {
        public GraphLabelView(Controls.TimeGraphContainerView owner, a.TimeGraphViewModel model, F.GraphBacking renderer) : base(owner, model, renderer)
        {
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                var d = AppKit.NSGraphicsContext.CurrentContext.GraphicsPort;

                GraphRenderer.A(d, Bounds, c.ThemeColors.h(AppearanceMonitor.GetAppearanceState()));

                var f = float.NaN;

                a.TimeGraphViewModel n = GraphModel;
                Seldevel.Settings.DisplaySettings o = GraphRenderer.aln;

                CoreGraphics.CGRect i = Bounds;

                var k = n.A(o, (float)i.Height);
                {
                    for (var j = 0; j < k.A().Count; j++)
                    {
                        var s = string.Format(k.B(), (j + 1) * k.a()) + App.Platform.StringTable.aU();

                        var t = GraphRenderer.A().A(s);

                        f = k.A()[j] + 2;

                        GraphRenderer.A().A(d, s, t.Width + 5, f, GraphRenderer.A().B(), F.ColorConverter.A(c.ThemeColors.f(AppearanceMonitor.GetAppearanceState())));
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
            }
        }
    }
}
