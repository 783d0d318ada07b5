using System;
using AppKit;
using CoreGraphics;

namespace Controls
{
	/// <summary>
	/// The time scale under a time graph's plot: its time labels; it fades out while the graph is highlighted.
	/// </summary>
	public class TimeGraphPlotView : GraphViewBase
	{
		public TimeGraphPlotView(TimeGraphContainerView owner, Events.HostLatencyTracker model, Assets.LatencyGraph renderer) : base(owner, model, renderer)
		{
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
			CGRect plot = Owner.GetPlotArea();
			context.SaveState();
			context.TranslateCTM(plot.X, plot.Bottom);
			GraphRenderer.DrawLabels(context, new CGRect(0, 0, plot.Width, (nfloat)Owner.padding.Bottom));
			context.RestoreState();
		}

		public void HideAnimated()
		{
			((NSView)Animator).AlphaValue = 0;
		}

		public void ShowAnimated()
		{
			((NSView)Animator).AlphaValue = 1;
		}
	}
}
