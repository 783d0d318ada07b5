/*
 * Non-editable, non-selectable text view drawn as a blue bar with centered white text that raises
 * Clicked when it is clicked. Every Value assignment goes through one AttributedTextBuilder, so
 * the styling set in the constructor applies to each new text.
 */
namespace AppUi
{
	using System;
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using App.Platform;


	public class ClickableTextView : NSTextView
	{
		public const float DefaultHeight = 26;
		private AttributedTextBuilder textBuilder;
		public event Action Clicked;

		public ClickableTextView(IntPtr handle) : base(handle)
		{
		}

		public ClickableTextView()
		{
			AddGestureRecognizer(new NSClickGestureRecognizer(OnClick));
			Editable = false;
			Selectable = false;
			BackgroundColor = NSColor.FromRgb(43, 130, 217);
			TextContainerInset = new CGSize(0, 6);
			textBuilder = new AttributedTextBuilder().Color(NSColor.White).Alignment(NSTextAlignment.Center).WithLineBreakMode(NSLineBreakMode.TruncatingTail);
			Value = StringTable.aj();
			SetFrameSize(new CGSize(0, 0));
		}

		public override string Value
		{
			get => base.Value;
			set
			{
				// The builder keeps its colour, alignment and truncation settings, so only the
				// text changes between builds.
				textBuilder.Text(value);
				TextStorage.SetString(textBuilder.Build());
			}
		}

		private void OnClick(NSClickGestureRecognizer recognizer)
		{
			Clicked?.Invoke();
		}
	}
}
