using System.Threading.Tasks;

namespace Menus
{
	public partial class TraceWindowController
	{
		private sealed partial class TraceTargetResolver
		{
			/// <summary>
			/// The same target typed again while its trace is not running: the window's trace is resumed instead of a new one made.
			/// </summary>
			public Task ResolveSentinelAsync()
			{
				return Task.Run(() => Owner.ViewModel.StartCollector());
			}
		}
	}
}
