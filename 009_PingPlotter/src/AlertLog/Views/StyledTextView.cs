/*
 * Read-only, non-selectable text view with a clear background that truncates at the tail. Setting
 * Value writes into the text storage an attributed string built with tail truncation and the
 * standard text color. The constructor sizes the frame to fit the initial text.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using AppUi;
using Controls;
using AlertLog.Views;

namespace AlertLog.Views
{
	public class StyledTextView : NSTextView
	{
		private NSMutableDictionary attributes = new NSMutableDictionary();

		public override string Value
		{
			get => base.Value;
			// The setter skips the base setter and writes the attributed string straight into
			// TextStorage.
			set => TextStorage.SetString(this.CreateAttributedString(value));
		}

		public StyledTextView(string text = "")
		{
			Editable = false;
			Selectable = false;
			Value = text;
			TextContainer.TextView.BackgroundColor = NSColor.Clear;
			this.DefaultParagraphStyle = new NSMutableParagraphStyle { LineBreakMode = NSLineBreakMode.TruncatingTail };
			VerticallyResizable = false;
			ViewExtensions.FitFrameToText(this);
		}

		private NSMutableAttributedString CreateAttributedString(string text) => new AttributedTextBuilder(text, attributes).WithLineBreakMode(NSLineBreakMode.TruncatingTail).Color(NSColor.Text).Build();
	}
}
