/*
 * Builds the three-row latency legend and colors each row from the theme for the current
 * appearance. It labels the rows from the warning and critical thresholds in the display settings.
 */
using AlertLog.Views;
using App.Platform;
using AppKit;
using AppShell;
using PingPlotter.Mac;
using Seldevel.Settings;

namespace Controls
{
	public class LatencyLegendController : NSViewController
	{
		private readonly DisplaySettings _settings;

		[System.Reflection.Obfuscation(Exclude = true)]
		public new LatencyColorLegendView View
		{
			get
			{
				return (LatencyColorLegendView) base.View;
			}
			set
			{
				base.View = value;
			}
		}

		public LatencyLegendController(DisplaySettings a)
		{
			_settings = a;
		}

		public override void LoadView()
		{
			View = new LatencyColorLegendView();
			View.LatencyGoodItem = new LatencyLegendItem(ColorExtensions.ToNSColor(c.ThemeColors.LatencyGood(AppearanceMonitor.GetAppearanceState())));

			View.AddSubview(View.LatencyGoodItem);

			View.LatencyWarningItem = new LatencyLegendItem(ColorExtensions.ToNSColor(c.ThemeColors.LatencyWarning(AppearanceMonitor.GetAppearanceState())));
			View.AddSubview(View.LatencyWarningItem);

			View.LatencyCriticalItem = new LatencyLegendItem(ColorExtensions.ToNSColor(c.ThemeColors.LatencyCritical(AppearanceMonitor.GetAppearanceState())));
			View.AddSubview(View.LatencyCriticalItem);

			RefreshLabels();
		}

		/// <summary>
		/// The rows cover ranges that meet without gaps. With warn 100 and critical 200, the labels
		/// read good prefix + 100, then 101 + separator + 200, then 201 + critical suffix. Call
		/// this after the thresholds change, since SetLabel redraws only rows whose text changed.
		/// </summary>
		public void RefreshLabels()
		{
			var warn = _settings.LatencyLevelWarn;
			var critical = _settings.LatencyLevelCritical;

			View.LatencyGoodItem.SetLabel(StringTable.LegendGoodPrefix() + warn + StringTable.LegendUnitSuffix());
			View.LatencyWarningItem.SetLabel(
				(warn + 1) + StringTable.LegendRangeSeparator() + critical + StringTable.LegendUnitSuffix());

			View.LatencyCriticalItem.SetLabel((critical + 1) + StringTable.LegendCriticalSuffix());
		}
	}
}
