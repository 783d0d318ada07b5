using Seldevel.Controller;
using Seldevel.Settings;

namespace Annotations
{
	/// <summary>
	/// A session over several targets (a summary): its rows are targets, not the hops of one route.
	/// </summary>
	public abstract class LocalContext : Events.SessionBase
	{
		protected LocalContext(IPingServer pingServer, DisplaySettings displaySettings, GeneralSettings generalSettings) : base(pingServer, displaySettings, generalSettings)
		{
		}
	}
}
