using System;
using System.Threading;
using App.Platform;
using AppKit;
using AppShell;
using Controls;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using Menus;

namespace AlertLog.Views
{
	using Strings = LocalizationResources.Strings;
	/// <summary>Represents a status bar shown the bottom of a window whenever there is a notice to be shown.</summary>
	public class RenewBannerView : NSView
	{
		/// <summary>The height of the notification area.</summary>
		public const float BannerHeight = 30f;

		/// <summary>The callback to invoke when the hide menu item is activated.</summary>
		private Action renewHandler;

		/// <summary>The hide notification menu.</summary>
		private HideNotificationMenu hideMenu;

		/// <summary>The button that allows the updated to be requested more urgently.</summary>
		private RenewSegmentedControl renewButton;

		/// <summary>The label that displays the contents of the notification.</summary>
		private ReadOnlyTextView2 messageLabel;

		/// <summary>Initializes a new instance of the <see cref="RenewBannerView" /> class.</summary>
		public RenewBannerView()
		{
			WantsLayer = true;
			Layer.BackgroundColor = NSColor.Clear.CGColor;
			Layer.BorderWidth = 1;
			Layer.BorderColor = NSColor.Black.CGColor;

			// The accent colour is only available from macOS 10.14, so older systems keep the
			// black border set above.
			if (NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 14, 0)))
			{
				Layer.BorderColor = NSColor.ControlAccentColor.CGColor;
			}

			// Create label
			messageLabel = new ReadOnlyTextView2(StringTable.M());
			// Centres the label vertically in the 30-point banner: a 16-point-high label gets y =
			// (30 - 16) / 2 = 7. The zero width is widened by WidthSizable once the banner is
			// resized.
			messageLabel.Frame = new CGRect(0, (BannerHeight - messageLabel.Frame.Height) / 2F, 0, messageLabel.Frame.Height);
			messageLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
			AddSubview(messageLabel);

			// Create hide dropdown
			hideMenu = new HideNotificationMenu();

			// Create button
			renewButton = new RenewSegmentedControl();
			// Segment 0 carries the label and opens the renew page; segment 1 carries the image
			// and the hide menu.
			renewButton.SegmentCount = 2;

			renewButton.AddSelectionHandler(() => OpenRenewPage());
			renewButton.SegmentStyle = NSSegmentStyle.SmallSquare;

			renewButton.SetImage(AppDelegate.LoadImage(StringTable.av()), 1);

			renewButton.SetMenu(hideMenu.GetMenu(), 1);

			// This must run after the segment count is set, because it labels and measures segment
			// 0. The banner is zero-wide at this point, so the button's x is negative, e.g. -83
			// for an 80-point button. MinXMargin then keeps its right edge 3 points inside as the
			// banner widens.
			SetButtonLabel(Strings.MaintenanceMenuRenewNow);
			AddSubview(renewButton);

			// Selecting the hide item runs every handler added through AddRenewHandler. It does
			// nothing when none are registered.
			hideMenu.HideItem().Activated += ((sender, e) => renewHandler?.Invoke());
		}

		/// <summary>Gets the notification message.</summary>
		public string Message()
		{
			return messageLabel.Value;
		}

		/// <summary>Sets the notification message.</summary>
		public void SetMessage(string value)
		{
			messageLabel.Value = value;
		}

		/// <summary>Gets the button label.</summary>
		public string ButtonLabel()
		{
			return renewButton.GetLabel(0);
		}

		/// <summary>Sets the button label.</summary>
		public void SetButtonLabel(string value)
		{
			renewButton.SetLabel(value, 0);

			nfloat buttonWidth = renewButton.SizeThatFits(new CGSize(200, 22)).Width;
			// The y offset of 3 and height of 25 keep the button inside the 30-point banner.
			renewButton.Frame = new CGRect(Frame.Width - buttonWidth - 3, 3, buttonWidth, 25);
			renewButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
			renewButton.AutoresizesSubviews = false;
		}

		/// <summary>Event handler for the notify button being clicked.</summary>
		private void OpenRenewPage()
		{
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(StringTable.GetString470()));
		}

		/// <summary>Adds a handler for the hide menu item being activated.</summary>
		public void AddRenewHandler(Action value)
		{
			// The compare-exchange is retried until no other thread has replaced the delegate
			// between the read and the swap, so concurrent adds are never lost.
			var initialValue = renewHandler;

			Action newVal;

			do
			{
				newVal = initialValue;
				var c = (Action) Delegate.Combine(newVal, value);
				initialValue = Interlocked.CompareExchange(ref renewHandler, c, newVal);
			} while (initialValue != newVal);
		}

		/// <summary>Removes a handler for the hide menu item being activated.</summary>
		public void RemoveRenewHandler(Action value)
		{
			var initialValue = renewHandler;
			Action newVal;

			do
			{
				newVal = initialValue;
				// Delegate.Remove drops the last matching entry and leaves the list unchanged if
				// the handler is absent. Removing the only handler leaves the field null.
				var c = (Action) Delegate.Remove(newVal, value);
				initialValue = Interlocked.CompareExchange(ref renewHandler, c, newVal);
			} while (initialValue != newVal);
		}

		/// <summary>Gets a value indicating whether the view's coordinate system is flipped.</summary>
		public override bool IsFlipped => true;

		/// <inheritdoc />
		public override void ViewDidChangeEffectiveAppearance()
		{
			// A CGColor is fixed when assigned and does not follow appearance changes, so the
			// background is applied again here.
			Layer.BackgroundColor = NSColor.Clear.CGColor;
			base.ViewDidChangeEffectiveAppearance();
		}
	}
}
