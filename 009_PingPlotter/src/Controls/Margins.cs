namespace Controls
{
	/// <summary>
	/// The space a time graph leaves around its plot for its labels, and the least width the latency scale needs.
	/// </summary>
	public class Margins
	{
		public double Top;
		public double Left;
		public double Bottom;
		public double Right;
		public double MinWidth;
	}
}
