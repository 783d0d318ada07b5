/*
 * Shows exception text in a scrollable, read-only text view inside a sheet dialog and returns the
 * task for the user's choice. The content is a 400-point-wide scroll view holding a text view that
 * grows vertically with its text. Besides the okay button, the dialog offers Close, paired with
 * false, and a submit option, paired with true.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using AppKit;
using Foundation;
using CoreGraphics;

using LocalizationResources;

namespace Controls
{
	using Strings = LocalizationResources.Strings;
	public static class ExceptionAlert
	{
		public static Task<bool> ShowExceptionAlert (String exceptionInfo, NSWindow parentWindow = null)
		{
			// A parent window that is not visible is replaced with null, so the dialog is not
			// attached to a hidden window.
			if (parentWindow != null && !parentWindow.IsVisible)
			{
				parentWindow = null;
			}

			var scrollView = new NSScrollView(new CGRect(0, 0, 400, 100));
			scrollView.BackgroundColor = NSColor.Clear;
			scrollView.DrawsBackground = false;
			scrollView.HasVerticalRuler = true;
			scrollView.HasHorizontalScroller = false;
			scrollView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

			var textView = new NSTextView(new CGRect(0, 0, 400, 55))
			{
				BackgroundColor = NSColor.Clear,
				DrawsBackground = false,
				Editable = false,
				TextContainerInset = new CGSize(10, 10),
				VerticallyResizable = true,
				HorizontallyResizable = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable,
			};

			// An unbounded container lets the text lay out at its full height, so the scroll view
			// has the whole text to scroll through.
			textView.TextContainer.ContainerSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue);

			scrollView.DocumentView = textView;
			textView.EnclosingScrollView.HasVerticalScroller = true;
			textView.Value = exceptionInfo; // must be done after DocumentView

			var modal = new SheetDialog<bool>(parentWindow, scrollView, Strings.ExceptionAlertDialogTitle);
			return modal.ShowAsync(Strings.DialogOkayButton, true,
			                new List<NamedValue<bool>>
			                {
								NamedValue<bool>.Create(Strings.ExceptionAlertDialogClose, false), NamedValue<bool>.Create(Strings.ExceptionAlertDialogSubmitSupportTicket, true)
			                }.ToArray());
		}
	}
}
