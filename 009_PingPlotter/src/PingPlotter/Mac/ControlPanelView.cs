/*
 * Lays out the panel header from left to right: mode switch, optional info button, title with
 * subtitle, two or three value boxes, an optional configuration picker with caption, then the
 * latency legend and a rotated axis checkbox. The license mode, grid type and configuration
 * settings, read from AppDelegate on every layout, decide which pieces show.
 */
using System;
using AppKit;
using AppShell;
using AppUi;
using Controls;
using CoreGraphics;
using Seldevel.Model;

namespace PingPlotter.Mac
{
	[System.Reflection.Obfuscation(ApplyToMembers = false)]
	public class ControlPanelView : NSView
	{
		public NSSegmentedControl ModeSwitch;
		public ContextMenuButton InfoButton;
		public NSView TitleView;
		public TargetIpView SubtitleView;
		public LabeledFieldView FirstValueBox;
		public LabeledFieldView SecondValueBox;
		public LabeledFieldView ThirdValueBox;
		private ServerComboBox detailsPanel;
		private ReadOnlyTextView2 captionLabel;
		public LatencyColorLegendView LatencyLegend;
		public CheckboxView AxisLabel;
		public GridType Grid;

		public ControlPanelView(GridType type)
		{
			Grid = type;
		}

		public ServerComboBox GetDetailsPanel()
		{
			return detailsPanel;
		}

		public void SetDetailsPanel(ServerComboBox value)
		{
			detailsPanel = value;
		}

		public ReadOnlyTextView2 GetCaptionLabel()
		{
			return captionLabel;
		}

		public void SetCaptionLabel(ReadOnlyTextView2 value)
		{
			captionLabel = value;
		}

		public override bool IsFlipped => true;

		public override void Layout()
		{
			base.Layout();

			// The info button appears only on the summary grid with a pro or standard license. The
			// mode reserve and the axis label need any license that is not free.
			var showCycleSeconds = Grid == GridType.Summary && (AppDelegate.CurrentLicense().IsProMode() || AppDelegate.CurrentLicense().IsStdMode());
			var showMode = !AppDelegate.CurrentLicense().IsFreeMode();

			ModeSwitch.Frame = new CGRect(11, 5, 60, 32);
			ModeSwitch.SetWidth(ModeSwitch.Frame.Width - 25, 0);
			ModeSwitch.SetWidth(20, 1);

			nfloat xPos;

			if (showCycleSeconds)
			{
				InfoButton.Hidden = false;
				InfoButton.Frame = new CGRect(ModeSwitch.Frame.Right + 2, 11, 20, 20);
				xPos = InfoButton.Frame.Right + 2;
			}
			else
			{
				InfoButton.Hidden = true;
				xPos = ModeSwitch.Frame.Right + 9;
			}

			var showConfigCombo = AppDelegate.CurrentLicense().IsProMode() && AppDelegate.SettingsStore().GetClientSettings().Configurations.Count > 1;
			// && binds tighter than ||, so this is true in three cases: pro with the default
			// config, whenever the configuration picker shows, or standard with the default
			// config.
			var showHealthCheckUrl = (AppDelegate.CurrentLicense().IsProMode() && AppDelegate.Instance().HandleDefaultConfig()) || (showConfigCombo || AppDelegate.CurrentLicense().IsStdMode() && AppDelegate.Instance().HandleDefaultConfig());

			// x is the room everything else needs, and the title gets the rest, clamped to
			// 220–400. For example, with the info button hidden, xPos is 71 + 9 = 80. With no URL
			// reserve and showMode on, x = 495, so an 800 pt panel gives a 305 pt title.
			var x = xPos +
			        11 +
			        120 +
			        11 +
			        120 +
			        11 +
			        (showHealthCheckUrl ? 146 : 0) +
			        LatencyColorLegendView.LEGEND_WIDTH +
			        11 +
			        (showMode ? 31 : 0);

			var titleWidth = Math.Min(400, Math.Max(220, Bounds.Width - x));

			TitleView.Frame = new CGRect(xPos, 7, titleWidth, 25);
			SubtitleView.Frame = new CGRect(TitleView.Frame.Left, 32, TitleView.Frame.Width, 25);

			FirstValueBox.Frame = new CGRect(TitleView.Frame.Right + 11, 7, 120, 60);
			SecondValueBox.Frame = new CGRect(FirstValueBox.Frame.Right + 11, 7, 120, 60);
			if (ThirdValueBox != null)
			{
				ThirdValueBox.Frame = new CGRect(SecondValueBox.Frame.Right + 11, 7, 150, 60);
			}

			// The picker and its caption follow the third value box only when that box exists and
			// HandleDefaultConfig is true. Otherwise they follow the second box.
			GetDetailsPanel().Frame = new CGRect((AppDelegate.Instance().HandleDefaultConfig() && ThirdValueBox != null ? ThirdValueBox.Frame.Right : SecondValueBox.Frame.Right) + 11, 7, 135, 25);
			GetDetailsPanel().Hidden = !showConfigCombo;

			GetCaptionLabel().Frame = new CGRect((AppDelegate.Instance().HandleDefaultConfig() && ThirdValueBox != null ? ThirdValueBox.Frame.Right : SecondValueBox.Frame.Right) + 11, 36, 135, 25);
			GetCaptionLabel().Hidden = GetDetailsPanel().Hidden;

			var xxx = (showConfigCombo ? GetDetailsPanel().Frame.Right : SecondValueBox.Frame.Right) + 11;

			var colorLegendXPos = Frame.Right;

			if (showMode)
			{
				var width = 47;

				// The checkbox is 47 pt wide, sits at least 14.5 pt past xxx and is rotated 90
				// degrees. The legend's right limit is 20 pt before the checkbox's left edge.
				AxisLabel.Frame = new CGRect(Math.Max(Frame.Right, xxx + 20 - 5.5f), 0, width, 20);
				AxisLabel.FrameRotation = 90;
				colorLegendXPos = AxisLabel.Frame.Left - 20;
			}

			var legendXpos = Math.Max(Frame.Right - LatencyColorLegendView.LEGEND_WIDTH - 11 - (showMode ? 20 : 0), xxx);

			LatencyLegend.Frame = new CGRect(legendXpos, 2, Math.Min(LatencyColorLegendView.LEGEND_WIDTH, colorLegendXPos - legendXpos), 47);
		}
	}
}
