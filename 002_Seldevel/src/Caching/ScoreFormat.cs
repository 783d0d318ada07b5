using System;

namespace Caching
{
	public static class ScoreFormat
	{
		/// <summary>
		/// The latency with the given decimals, or <paramref name="noValueText"/> when it is not a measure.
		/// </summary>
		public static string Format(float latency, int decimals, string noValueText, IFormatProvider provider)
		{
			if (FloatComparer.IsMissing(latency))
				return noValueText;
			return latency.ToString("F" + decimals, provider);
		}
	}
}
