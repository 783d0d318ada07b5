using App.Platform;

namespace Ui
{
	public partial class HtmlWindowHost
	{
		/// <summary>
		/// What the engine is to PingPlotter Cloud, as the pages name it: the Cloud's console, an agent, or nothing.
		/// </summary>
		public string NetworkClientTypeString()
		{
			if (global::AppShell.AppDelegate.PingServer().IsMagnetoEnabled())
			{
				return StringTable.CloudConnectName();
			}
			return global::AppShell.AppDelegate.PingServer().IsSentinelEnabled() ? StringTable.Agent() : string.Empty;
		}

		/// <summary>
		/// What the pages call a machine that traces for PingPlotter Cloud.
		/// </summary>
		public string NetworkSentinelTypeString()
		{
			return StringTable.Agent();
		}
	}
}
