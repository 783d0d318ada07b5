/*
 * Shows a resizable 900x800 window whose whole content is a custom-drawn graph for a collector
 * session. The constructor builds the graph's view model from the session, wraps DrawGraphView in
 * an ActionHostView and subscribes to the view model's StatsChanged event. Each stats update
 * queues a redraw on the main thread. Drawing asks the view model to render through a
 * CGContext-backed canvas, using the size and content supplied by the three provider delegates.
 */
using AppKit;
using CoreGraphics;
using a;
using Controls;
using NGraphics;
using System;
using System.Collections.Generic;

namespace Ui
{
    public class SupportTicketWindow : NSWindow
    {
        ActionHostView graphView;
        Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM graphController;
        ICanvas canvas;
        Annotations.CollectorSession pingPlotter;

        [System.Reflection.Obfuscation(Exclude = true)]
        public new DialogContentView ContentView
        {
            get { return (DialogContentView)base.ContentView; }
            set { base.ContentView = value; }
        }

        /// <summary>
        /// WidthProvider, HeightProvider and ContentProvider are invoked on every draw, so all
        /// three must be assigned before the window first displays.
        /// </summary>
        public Func<Events.ColumnDisplayStateView> ContentProvider { get; set; }

        public Func<double> WidthProvider { get; set; }

        public Func<double> HeightProvider { get; set; }

        static readonly CGRect sDefaultFrame = new CGRect(0, 0, 900, 800);
      
        public SupportTicketWindow(Annotations.CollectorSession plotter) : base(sDefaultFrame, NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.Resizable, NSBackingStore.Buffered, false)
        {
            pingPlotter = plotter;
            SetFrame(sDefaultFrame, true);

            graphController = new Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM(pingPlotter, pingPlotter.GetViewModel());
            graphView = new ActionHostView(DrawGraphView);
            ContentView = new DialogContentView(graphView);
            // Stats events can be raised from another thread, so OnStatsUpdated only schedules a
            // repaint on the main thread.
            pingPlotter.GetViewModel().StatsChanged += new Events.SampleBatchHandler(OnStatsUpdated);
        }

        void DrawGraphView(NSView view)
        {
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            // The canvas is created for this draw's graphics context before RenderImage runs, so
            // UnitsToCanvas hands the renderer the current context and not the one from a previous
            // draw.
            canvas = new CGContextCanvas(context);

            graphController.RenderImage(this.WidthProvider.Invoke(), this.HeightProvider.Invoke(), ((Events.SessionBase)pingPlotter).GetPrimarySample(), this.ContentProvider.Invoke(), new Seldevel.Alerts.Actions.TimegraphAndHostHistoryVM.CanvasFactory(this.UnitsToCanvas), null);
        }

        private void OnStatsUpdated(int finalPixel, Dictionary<int, Events.RouteHostEntry> pingSamples, float maxLatency, bool isInfinite)
        {
            BeginInvokeOnMainThread(() =>
            {
                this.Redraw();
            });
        }

        private void Redraw()
        {
            Controls.ViewExtensions.MarkNeedsDisplay(graphView);
        }

        /// <summary>
        /// This method is passed to RenderImage as the canvas factory: it resizes the window's
        /// content to the requested size and returns the canvas prepared in DrawGraphView.
        /// </summary>
        ICanvas UnitsToCanvas(double widthMeasureUnit, double heightMeasureUnit)
        {
            SetContentSize(new CGSize(widthMeasureUnit, heightMeasureUnit));

            return canvas;
        }
    }

    /// <summary>
    /// Keeps the single graph view filling the content view's bounds.
    /// </summary>
    public class DialogContentView : NSView
    {
        ActionHostView graphView;

        public override bool IsFlipped => true;

        public DialogContentView(ActionHostView graphView)
        {
            this.graphView = graphView;
            AddSubview(graphView);
        }

        public override void Layout()
        {
            graphView.Frame = Bounds;
        }

        public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
        {
            // Resizing goes through Layout, so the graph follows the new window size straight
            // away.
            Layout();
        }
    }

    /// <summary>
    /// Draws our canvas using the delegated method (DrawGraphView)
    /// </summary>
    public class ActionHostView : NSView
    {
        Action<NSView> drawAction;

        public override bool IsFlipped => true;

        public ActionHostView(Action<NSView> action)
        {
            drawAction = action;
        }

        //---- when the graph view needs to be drawn
        public override void DrawRect(CGRect rect)
        {
            // The dirty rectangle is ignored, and the delegate always redraws the whole view.
            drawAction.Invoke(this);
        }
    }
}
