/*
 * A read-only text view, blue on a clear background, that runs every registered Action when the
 * mouse is pressed on it. SetUnderlinedText can swap in the same text with a single underline.
 */
using Foundation;
using System;
using ObjCRuntime;
using AppKit;
using WebKit;
using System.Linq;
using CoreGraphics;
using AppShell;

namespace Controls
{
	public class ClickableTextView : NSTextView
	{
		private Action _clickHandler;

		public ClickableTextView(string text = "")
		{
			TextColor = NSColor.Blue;
			BackgroundColor = NSColor.Clear;
			Editable = false;
			Selectable = false;
			Value = text;
		}

		public void SetUnderlinedText(string description)
		{
			var attrEditorText = new NSMutableAttributedString(description);
			attrEditorText.AddAttribute(
				NSStringAttributeKey.UnderlineStyle,
				NSNumber.FromInt32((int)NSUnderlineStyle.Single),
				new NSRange(0, attrEditorText.Length));
			TextStorage.SetString(attrEditorText);
		}

		public void AddClickHandler(Action handler)
		{
			_clickHandler += handler;
		}

		public void RemoveClickHandler(Action handler)
		{
			_clickHandler -= handler;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// MouseDown does not call base, so this view handles the press itself; with no
			// handlers registered, a click does nothing.
			if (_clickHandler != null)
			{
				_clickHandler();
			}
		}
	}
}
