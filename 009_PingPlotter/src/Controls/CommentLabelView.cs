using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Controls
{
	/// <summary>
	/// A label of plain or attributed text with insets around it, sized to its text.
	/// </summary>
	public class CommentLabelView : NSTextView
	{
		public CommentLabelView(string text)
		{
			Editable = false;
			Selectable = false;
			DrawsBackground = false;
			Value = text;
			SizeToFitText();
		}

		public void SetHorizontalInset(nfloat inset)
		{
			TextContainerInset = new CGSize(inset, TextContainerInset.Height);
		}

		public void SetVerticalInset(nfloat inset)
		{
			TextContainerInset = new CGSize(TextContainerInset.Width, inset);
		}

		public void SetText(NSAttributedString text)
		{
			TextStorage.SetString(text);
		}

		public void SizeToFitText()
		{
			CGSize size = TextStorage.Size;
			SetFrameSize(new CGSize(size.Width + TextContainerInset.Width * 2, size.Height + TextContainerInset.Height * 2));
		}
	}
}
