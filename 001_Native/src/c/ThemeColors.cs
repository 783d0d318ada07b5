using Caching;

namespace c
{
	/// <summary>
	/// The screen's appearance: dark when active.
	/// </summary>
	public enum ActivationState
	{
		Inactive,
		Active
	}

	/// <summary>
	/// The colours the latency graphs are drawn in: the time graph's (k…) and the trace grid's (K…), and the paints a
	/// caller may give instead of them.
	/// </summary>
	public static class ThemeColors
	{
		/// <summary>Time graph: the latency bands (above critical, warning, good), grid lines, marks, loss, latency and time labels.</summary>
		public static readonly Color2 kv = Color2.FromRgba(255, 214, 214);
		public static readonly Color2 kw = Color2.FromRgba(255, 248, 200);
		public static readonly Color2 kx = Color2.FromRgba(255, 255, 255);
		public static readonly Color2 kC = Color2.FromRgba(128, 128, 128);
		public static readonly Color2 kH = Color2.FromRgba(200, 200, 200);
		public static readonly Color2 kJ = Color2.FromRgba(0, 96, 255, 64);
		public static readonly Color2 kK = Color2.FromRgba(255, 0, 0);
		public static readonly Color2 kL = Color2.FromRgba(0, 0, 0);
		public static readonly Color2 kE = Color2.FromRgba(96, 96, 96);
		public static readonly Color2 kF = Color2.FromRgba(64, 64, 64);

		/// <summary>Trace grid: the latency bands, loss fill and outline, the latency marker and the peak cross.</summary>
		public static readonly Color2 KW = kv;
		public static readonly Color2 Kv = kw;
		public static readonly Color2 KV = kx;
		public static readonly Color2 Kw = Color2.FromRgba(255, 0, 0, 128);
		public static readonly Color2 Kx = kK;
		public static readonly Color2 Ky = kL;
		public static readonly Color2 KZ = Color2.FromRgba(204, 0, 0);

		/// <summary>Time graph: the line along its top, its axes, and the packet loss scale and label.</summary>
		public static readonly Color2 kQ = Color2.FromRgba(160, 160, 160);
		public static readonly Color2 kp = Color2.FromRgba(96, 96, 96);
		public static readonly Color2 kP = kK;
		public static readonly Color2 ko = kK;

		private static readonly StrokePaint LightBands = new StrokePaint { yk = kv, yK = kw, yj = kx, yL = kL };
		private static readonly StrokePaint DarkBands = new StrokePaint { yk = Color2.FromRgba(96, 40, 40), yK = Color2.FromRgba(90, 84, 40), yj = Color2.FromRgba(40, 40, 40), yL = Color2.FromRgba(220, 220, 220) };
		private static readonly FillPaint LightMarks = new FillPaint(Ky, KZ, Kw, Kx, kC);
		private static readonly FillPaint DarkMarks = new FillPaint(Color2.FromRgba(230, 230, 230), Color2.FromRgba(255, 90, 90), Kw, Color2.FromRgba(255, 90, 90), Color2.FromRgba(160, 160, 160));
		private static readonly FillPaint LightJitter = new FillPaint(Color2.FromRgba(245, 245, 255), Color2.FromRgba(0, 0, 160), Color2.FromRgba(0, 160, 0), Color2.FromRgba(0, 160, 0), kC);
		private static readonly FillPaint DarkJitter = new FillPaint(Color2.FromRgba(30, 30, 40), Color2.FromRgba(120, 160, 255), Color2.FromRgba(80, 200, 80), Color2.FromRgba(80, 200, 80), kC);

		private static T Pick<T>(ActivationState appearance, T light, T dark) => appearance == ActivationState.Active ? dark : light;

		/// <summary>The latency bands and the latency line's colour in the appearance (dark when active).</summary>
		public static StrokePaint h(ActivationState appearance) => Pick(appearance, LightBands, DarkBands);
		/// <summary>The trace grid graph's marks in the appearance.</summary>
		public static FillPaint c(ActivationState appearance) => Pick(appearance, LightMarks, DarkMarks);
		/// <summary>The jitter graph's colours: background (A), bars and label (a), target line (B).</summary>
		public static FillPaint H(ActivationState appearance) => Pick(appearance, LightJitter, DarkJitter);
		/// <summary>The time graph's major and minor grid lines, the quick-live arrow and the comment markers' border.</summary>
		public static Color2 f(ActivationState appearance) => Pick(appearance, Color2.FromRgba(200, 200, 200), Color2.FromRgba(80, 80, 80));
		public static Color2 D(ActivationState appearance) => Pick(appearance, Color2.FromRgba(230, 230, 230), Color2.FromRgba(60, 60, 60));
		public static Color2 g(ActivationState appearance) => Pick(appearance, Color2.FromRgba(0, 0, 0, 96), Color2.FromRgba(255, 255, 255, 96));
		public static Color2 GetGridColor(ActivationState appearance) => Pick(appearance, kC, Color2.FromRgba(160, 160, 160));
		/// <summary>The hop number's pill below the warning level, below the critical level, and above.</summary>
		public static Color2 TransparentToYellow(ActivationState appearance) => Pick(appearance, Color2.FromRgba(255, 230, 0, 96), Color2.FromRgba(200, 180, 0, 128));
		public static Color2 TransparentToOrange(ActivationState appearance) => Pick(appearance, Color2.FromRgba(255, 165, 0, 128), Color2.FromRgba(220, 130, 0, 160));
		public static Color2 TransparentToRed(ActivationState appearance) => Pick(appearance, Color2.FromRgba(255, 0, 0, 128), Color2.FromRgba(220, 40, 40, 160));
		/// <summary>The latency legend's swatches: the bands' colours.</summary>
		public static Color2 LatencyGood(ActivationState appearance) => h(appearance).yj;
		public static Color2 LatencyWarning(ActivationState appearance) => h(appearance).yK;
		public static Color2 LatencyCritical(ActivationState appearance) => h(appearance).yk;

		/// <summary>
		/// The latency bands of a graph (above critical, warning, good) and its latency line's colour.
		/// </summary>
		public class StrokePaint
		{
			public Color2 yk;
			public Color2 yK;
			public Color2 yj;
			public Color2 yL;
		}

		/// <summary>
		/// The marks of the trace grid's graph: latency marker, peak cross, loss fill and outline, min/max range line.
		/// </summary>
		public class FillPaint
		{
			private readonly Color2 marker, peak, lossFill, lossOutline, range;

			public FillPaint(Color2 marker, Color2 peak, Color2 lossFill, Color2 lossOutline, Color2 range)
			{
				this.marker = marker;
				this.peak = peak;
				this.lossFill = lossFill;
				this.lossOutline = lossOutline;
				this.range = range;
			}

			public Color2 A() => marker;
			public Color2 a() => peak;
			public Color2 B() => lossFill;
			public Color2 b() => lossOutline;
			public Color2 C() => range;
		}
	}
}
