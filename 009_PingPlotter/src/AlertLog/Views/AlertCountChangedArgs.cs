
namespace AlertLog.Views
{
	/// <summary>
	/// A time graph shown in or taken out of a window's graph list.
	/// </summary>
	public class AlertCountChangedArgs
	{
		public bool Added { get; set; }

		public PingPlotter.Mac.TimeGraphController Controller { get; set; }
	}
}
