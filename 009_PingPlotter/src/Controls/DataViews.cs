/*
 * Supplies the table-row and text views for lists whose rows react to hover. SelectableTableRow
 * owns a read-only text view and a delete button. When its highlighted flag flips, it recolours
 * the text, shows or hides the button and repaints itself with a highlight fill. ReadOnlyTextView
 * is a non-editable, non-selectable, tail-truncating label that refuses hit testing, so pointer
 * events land on whatever lies beneath it.
 */
using System;
using System.Runtime.CompilerServices;

using AppKit;
using CoreGraphics;
using CoreImage;
using CoreAnimation;
using Foundation;

using PingPlotter.Mac;

namespace Controls
{
	public class SelectableTableRow : NSTableRowView
	{
		ReadOnlyTextView text;
		public String GetLabelText()
		{
			return GetTextView().Value;
		}
		public void SetLabelText(String value)
		{
			GetTextView().Value = value;
		}
		public ReadOnlyTextView GetTextView()
		{
			return text;
		}
		private void SetTextView(ReadOnlyTextView value)
		{
			text = value;
		}
		DeleteHoverButton deleteButton;
		public DeleteHoverButton GetDeleteButton()
		{
			return deleteButton;
		}
		private void SetDeleteButton(DeleteHoverButton value)
		{
			deleteButton = value;
		}

		public override bool Selected {
			get {
				return base.Selected;
			}
			set {
				base.Selected = value;
			}
		}

		private bool mouseInsideInner;
		public bool IsHighlighted()
		{
			return mouseInsideInner;
		}
		/// <summary>
		/// Work happens only on a real change, so repeated calls with the same value cause no
		/// recolouring or redraw; true shows the delete button and switches to the selected text
		/// colour.
		/// </summary>
		public void SetHighlighted(bool value)
		{
			if (mouseInsideInner != value)
			{
				mouseInsideInner = value;
				GetTextView().TextColor = value ? NSColor.AlternateSelectedControlText : NSColor.ControlText;
				GetDeleteButton().Hidden = !value;
				NeedsDisplay = true;
			}
		}

		public SelectableTableRow(String text = "empty") : base ()
		{
			SetTextView(new ReadOnlyTextView());
			SetDeleteButton(new DeleteHoverButton());
			GetDeleteButton().Hidden = true;

			// The button needs a layer before its Layer background can be set; the fill is the
			// selected-control colour at half opacity.
			GetDeleteButton().WantsLayer = true;
			GetDeleteButton().Layer.BackgroundColor = NSColor.SelectedControl.ColorWithAlphaComponent(0.5f).CGColor;
		}
		public override void DrawBackground(CGRect dirtyRect)
		{
			// The highlight fills the whole Bounds rather than just dirtyRect, and replaces the
			// default background while the flag is set.
			if (IsHighlighted())
			{
				var currentContext = NSGraphicsContext.CurrentContext.GraphicsPort;
				currentContext.SetFillColor(NSColor.AlternateSelectedControl.CGColor);
				currentContext.FillRect(Bounds);
			}
			else
			{
				base.DrawBackground(dirtyRect);
			}
		}
	}
	public class ReadOnlyTextView : NSTextView
	{
		public ReadOnlyTextView() : base()
		{
			Selectable = false;
			Editable = false;
			TextContainerInset = new CGSize(3, 3);
			MinSize = new CGSize(0, 20);
			BackgroundColor = NSColor.Clear;
			DrawsBackground = false;
			VerticallyResizable = false;
			TextContainer.WidthTracksTextView = true;

			DefaultParagraphStyle = new NSMutableParagraphStyle
			{
				LineBreakMode = NSLineBreakMode.TruncatingTail
			};
		}
		/// <summary>
		/// Returning null takes this view out of hit testing, so clicks go to the row or other view
		/// behind it instead.
		/// </summary>
		public override NSView HitTest(CGPoint point)
		{
			return null;
		}
	}
}
