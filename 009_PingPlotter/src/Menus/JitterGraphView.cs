/*
 * When ShowGuide is on, draws the jitter panel of a time graph: a themed background, a dashed
 * target line, one vertical segment per sample and a centered label. The vertical scale comes from
 * settings or from the samples, and it is published through JitterScale so listeners learn when it
 * changes.
 */
namespace Menus
{
	using System;
	using c;
	using a;
	using AppKit;
	using Foundation;
	using CoreGraphics;
	using CoreText;
	using Controls;
	using AlertLog.Views;
	using App.Platform;


	public class JitterGraphView : GraphViewBase
	{
		private bool showGuide;
		private float jitterScale;
		/// <summary>
		/// Raised only when JitterScale receives a different value, so repeated redraws at the same
		/// scale do not notify.
		/// </summary>
		public Action ScaleChanged;

		public bool ShowGuide
		{
			get => showGuide;
			set => showGuide = value;
		}

		public float JitterScale
		{
			get => jitterScale;
			set
			{
				if (jitterScale != value)
				{
					jitterScale = value;
					ScaleChanged?.Invoke();
				}
			}
		}

		public JitterGraphView(TimeGraphContainerView container, Events.HostLatencyTracker viewModel, Assets.LatencyGraph backing) : base(container, viewModel, backing)
		{
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			if (!ShowGuide)
				return;

			var colors = ThemeColors.H(AppearanceMonitor.GetAppearanceState());
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;
			context.SetFillColor(Assets.CoreColorExtensions.ToCGColor(colors.A()));
			context.FillRect(Bounds);

			var samples = GraphModel.BuildRows();
			float scale = 0;
			// A positive configured scale wins; otherwise the largest sample Threshold is used,
			// and the scale stays 0 when no Threshold is above 0.
			if (GraphRenderer.settings.ScaleJitterMS > 0)
			{
				scale = GraphRenderer.settings.ScaleJitterMS;
			}
			else
			{
				foreach (var sample in samples)
				{
					if (sample.Threshold > scale)
						scale = sample.Threshold;
				}
			}
			JitterScale = scale;

			// Maps a value to a y coordinate counted down from Bounds.Height: with height 100 and
			// scale 50, a value of 10 gives 100 - 20 = 80.
			int ToY(float value) => (int)((double)Bounds.Height - Math.Round((double)(value / scale * Bounds.Height)));

			var targetY = ToY(GraphRenderer.settings.JitterGraphTargetLine);
			// Saving and restoring the state keeps the 7-on, 7-off dash pattern from applying to
			// the sample strokes below.
			context.SaveState();
			context.MoveTo(0, targetY);
			context.AddLineToPoint(Bounds.Width, targetY);
			context.SetLineDash(0, new nfloat[] { 7, 7 });
			context.SetStrokeColor(Assets.CoreColorExtensions.ToCGColor(colors.B()));
			context.SetLineWidth(1);
			context.DrawPath(CGPathDrawingMode.Stroke);
			context.RestoreState();

			var path = new CGPath();
			foreach (var sample in samples)
			{
				if (!sample.IsActive && !sample.HasProgress)
					continue;

				// A zero Threshold uses Bounds.Height, the y that 0 maps to, without dividing by
				// the scale; a NaN Deviation2 gives a one-point segment.
				int top = sample.Threshold != 0 ? ToY(sample.Threshold) : (int)Bounds.Height;
				int bottom = float.IsNaN(sample.Deviation2) ? top + 1 : ToY(sample.Deviation2) + 1;
				int x = sample.TotalCount;
				path.MoveToPoint(x, top);
				path.AddLineToPoint(x, bottom);
			}

			// Antialiasing is turned off so the one-point segments stay sharp.
			context.SetShouldAntialias(false);
			context.SetAllowsAntialiasing(false);
			context.AddPath(path);
			context.SetStrokeColor(Assets.CoreColorExtensions.ToCGColor(colors.a()));
			context.SetLineWidth(1);
			context.StrokePath();

			labelLayout.DrawText(context, labelText, Bounds.Width / 2 - labelWidth, 5, Assets.CoreColorExtensions.ToCGColor(colors.a()));
		}

		private static Native.TextMeasurer labelLayout = new Native.TextMeasurer(new CTFont(StringTable.GetString565(), 10.5f));
		private static string labelText = StringTable.CachedString878();
		/// <summary>
		/// Measured once when the class loads, because the label and its font never change.
		/// </summary>
		private static nfloat labelWidth = labelLayout.MeasureWidth(labelText);
	}
}
