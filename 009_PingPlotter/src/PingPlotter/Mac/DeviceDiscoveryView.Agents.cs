using AlertLog.Views;
using AppShell;
using CoreGraphics;

namespace PingPlotter.Mac
{
	public partial class DeviceDiscoveryView
	{
		private const float AGENT_COMBO_WIDTH = 200f;

		/// <summary>
		/// While agents are on (AppDelegate.HandleDefaultConfig), shows the agent picker left of the scan button: a scan and the
		/// traces opened then run on the agent picked (none: on this computer). Otherwise there is no picker.
		/// </summary>
		private void UpdateAgentComboBox()
		{
			if (!AppDelegate.Instance().HandleDefaultConfig())
			{
				_agentComboBox?.RemoveFromSuperview();
				_agentComboBox = null;
				return;
			}
			if (_agentComboBox == null)
			{
				_agentComboBox = new SentinelComboBox(AppDelegate.Instance().GetSentinelList());
				AddSubview(_agentComboBox);
			}
			_agentComboBox.Frame = new CGRect(_toggleRunBtn.Frame.X - AGENT_COMBO_WIDTH - PADDING, _toggleRunBtn.Frame.Y,
				AGENT_COMBO_WIDTH, _toggleRunBtn.Frame.Height);
		}
	}
}
