/*
 * Stacks the three legend items in equal rows of fixed LEGEND_WIDTH and recolors them when the
 * effective appearance changes. ControlPanelView also reads LEGEND_WIDTH to reserve room for the
 * legend.
 */
using System;
using AlertLog.Views;
using AppKit;
using AppShell;
using CoreGraphics;

namespace PingPlotter.Mac
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class LatencyColorLegendView : NSView
	{
		public static nfloat LEGEND_WIDTH = 100;

		public LatencyLegendItem LatencyGoodItem;
		public LatencyLegendItem LatencyWarningItem;
		public LatencyLegendItem LatencyCriticalItem;

		public override bool IsFlipped => true;

		public override void Layout()
		{
			// Row height is floored to whole points. A 47 pt tall legend gives 15 pt rows at y 0,
			// 15 and 30, which leaves 2 pt unused.
			var separatorHeight = (float)Math.Floor(Bounds.Height / 3);

			LatencyGoodItem.Frame = new CGRect(0, separatorHeight * 0, LEGEND_WIDTH, separatorHeight);
			LatencyWarningItem.Frame = new CGRect(0, separatorHeight * 1, LEGEND_WIDTH, separatorHeight);
			LatencyCriticalItem.Frame = new CGRect(0, separatorHeight * 2, LEGEND_WIDTH, separatorHeight);
		}

		public override void ViewDidChangeEffectiveAppearance()
		{
			base.ViewDidChangeEffectiveAppearance();

			// Fill colors are read again from the theme for the new appearance state.
			LatencyGoodItem.SetFillColor(ColorExtensions.ToNSColor(c.ThemeColors.LatencyGood(AppearanceMonitor.GetAppearanceState())));
			LatencyWarningItem.SetFillColor(ColorExtensions.ToNSColor(c.ThemeColors.LatencyWarning(AppearanceMonitor.GetAppearanceState())));
			LatencyCriticalItem.SetFillColor(ColorExtensions.ToNSColor(c.ThemeColors.LatencyCritical(AppearanceMonitor.GetAppearanceState())));
		}
	}
}
