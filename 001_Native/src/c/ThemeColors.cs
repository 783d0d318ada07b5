using Caching;

namespace c
{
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

		/// <summary>
		/// The latency bands of a graph (above critical, warning, good) and its line colour.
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
