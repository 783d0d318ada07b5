/*
 * A flipped container that puts an optional bold title above a content view and a right-aligned
 * row of buttons below it. SetupButtons builds buttons that each complete one shared
 * TaskCompletionSource, and Layout places them on every resize.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Controls;

namespace PingPlotter.Mac
{
	[Obfuscation(ApplyToMembers = true)]
	public class CustomSheetContentViewWrapper : NSView
	{

		private const float buttonHeight = 25f;
		private const float buttonMargin = 10f;

		private NSTextView _titleView;

		public override bool IsFlipped
		{
			get { return true; }
		}

		public NSTextView TitleView
		{
			get { return _titleView; }
			private set { _titleView = value; }
		}

		List<NSButton> buttonViews = new List<NSButton>();

		/// <summary>
		/// NSSheetContentView manages the buttons and title for us. We
		/// simply wrap it to provide a nice layout
		/// </summary>
		public CustomSheetContentViewWrapper(NSView contentView, string title)
		{
			// With a title, the content view moves down to start at the title's bottom edge (10 +
			// 22 = 32), because IsFlipped makes Y grow downward.
			if (!string.IsNullOrEmpty(title))
			{
				TitleView = new NSTextView();
				TitleView.BackgroundColor = NSColor.Clear;
				TitleView.Value = title;
				TitleView.Editable = false;
				NSMutableAttributedStringAppKitAddons.ApplyFontTraits(TitleView.TextStorage, NSFontTraitMask.Bold, new Foundation.NSRange(0, TitleView.Value.Length));
				TitleView.Frame = new CGRect(10.0, 10.0, contentView.Frame.Width, 22);
				var frame = contentView.Frame;
				frame.Y = TitleView.Frame.Bottom;
				contentView.Frame = frame;
				AddSubview(TitleView);
			}
			AddSubview(contentView);
			// The height adds room for one button row below the content: its bottom plus 25 plus
			// 10.
			Frame = new CGRect(0, 0, contentView.Frame.Width, contentView.Frame.Bottom + buttonHeight + buttonMargin);
		}

		public void SetupButtons<T>(TaskCompletionSource<T> onResult,
			string closeText, params NamedValue<T>[] buttons)
		{
			// Old buttons are removed first, so a repeated call replaces the row instead of adding
			// to it.
			foreach (var btn in buttonViews)
			{
				btn.RemoveFromSuperview();
			}
			buttonViews.Clear();
			if (!string.IsNullOrEmpty(closeText))
			{
				var close = new NSButton();
				close.Title = closeText;
				close.BezelStyle = NSBezelStyle.RegularSquare;
				close.Activated += (sender, e) =>
				{
					// The TrySet calls let only the first click settle the task; later clicks
					// change nothing.
					onResult.TrySetCanceled();
				};
				buttonViews.Add(close);
				AddSubview(close);
			}
			foreach (var btn in buttons)
			{
				var bttn = new NSButton();
				bttn.Title = btn.GetName();
				bttn.BezelStyle = NSBezelStyle.RegularSquare;
				bttn.Activated += (sender, e) =>
				{
					onResult.TrySetResult(btn.GetValue());
				};
				buttonViews.Add(bttn);
				AddSubview(bttn);
			}
			Layout();
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			Layout();
		}

		public override void Layout()
		{
			var y = Frame.Height - buttonHeight - buttonMargin;
			var x = Bounds.Width;
			// Places buttons from the last one backwards, each 10 points left of the previous left
			// edge, so the close button ends up leftmost. For example, a width of 400 and a
			// 60-wide last button give x = 330.
			for (int i = buttonViews.Count - 1; i >= 0; i--)
			{
				buttonViews[i].SizeToFit();
				var w = buttonViews[i].Bounds.Width;
				buttonViews[i].Frame = new CGRect(x - buttonMargin - w, y, w, buttonHeight);
				x = buttonViews[i].Frame.Left;
			}
		}
	}
}
