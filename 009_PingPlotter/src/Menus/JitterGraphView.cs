namespace Menus
{
	using System;
	using c;
	using e;
	using F;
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

		public JitterGraphView(TimeGraphContainerView container, TimeGraphViewModel viewModel, GraphBacking backing) : base(container, viewModel, backing)
		{
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			if (!ShowGuide)
				return;

			var colors = ThemeColors.H(AppearanceMonitor.GetAppearanceState());
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;
			context.SetFillColor(ColorConverter.A(colors.A()));
			context.FillRect(Bounds);

			var samples = GraphModel.T();
			float scale = 0;
			if (GraphRenderer.aln.ScaleJitterMS > 0)
			{
				scale = GraphRenderer.aln.ScaleJitterMS;
			}
			else
			{
				foreach (var sample in samples)
				{
					if (sample.D() > scale)
						scale = sample.D();
				}
			}
			JitterScale = scale;

			int ToY(float value) => (int)((double)Bounds.Height - Math.Round((double)(value / scale * Bounds.Height)));

			var targetY = ToY(GraphRenderer.aln.JitterGraphTargetLine);
			context.SaveState();
			context.MoveTo(0, targetY);
			context.AddLineToPoint(Bounds.Width, targetY);
			context.SetLineDash(0, new nfloat[] { 7, 7 });
			context.SetStrokeColor(ColorConverter.A(colors.B()));
			context.SetLineWidth(1);
			context.DrawPath(CGPathDrawingMode.Stroke);
			context.RestoreState();

			var path = new CGPath();
			foreach (var sample in samples)
			{
				if (!sample.I() && !sample.h())
					continue;

				int top = sample.D() != 0 ? ToY(sample.D()) : (int)Bounds.Height;
				int bottom = float.IsNaN(sample.d()) ? top + 1 : ToY(sample.d()) + 1;
				int x = sample.A();
				path.MoveToPoint(x, top);
				path.AddLineToPoint(x, bottom);
			}

			context.SetShouldAntialias(false);
			context.SetAllowsAntialiasing(false);
			context.AddPath(path);
			context.SetStrokeColor(ColorConverter.A(colors.a()));
			context.SetLineWidth(1);
			context.StrokePath();

			labelLayout.a(context, labelText, Bounds.Width / 2 - labelWidth, 5, ColorConverter.A(colors.a()));
		}

		private static LabelLayout labelLayout = new LabelLayout(new CTFont(StringTable.GetString565(), 10.5f));
		private static string labelText = StringTable.CachedString878();
		private static nfloat labelWidth = labelLayout.a(labelText);
	}
}
