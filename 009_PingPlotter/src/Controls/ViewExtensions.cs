/*
 * NSView, NSTextView, NSButton and NSTableView helpers for redrawing, sizing, ancestry checks and
 * clearing selection.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Controls {
	public static class ViewExtensions {
		public static void MarkNeedsDisplay(this NSView view) {
			if (view != null) {
				view.NeedsDisplay = true;
			}
		}

		/// <summary>
		/// Ensure rich string height adjusted to what it's supposed to be
		/// To be used only when text is splitted with LineBreakMode = Wrapping
		/// </summary>
		public static void FitFrameToText(this NSTextView view) {
			// Measures the glyphs of the whole text and adds the rect's origin, so the frame also
			// covers the container's offset.
			var z = view.LayoutManager.BoundingRectForGlyphRange(new NSRange { Length = view.TextStorage.Value.Length }, view.TextContainer);
			view.SetFrameSize(new CGSize(z.Width+z.X, z.Height+z.Y));
		}

		public static bool IsWithinAncestors(this NSView view, NSView ancestor, int depth = 5) {
			if (view == null || ancestor == null) {
				return false;
			}

			var e = view;
			// Checks the view itself and then at most depth-1 superviews; with the default of 5,
			// an ancestor five levels up is not found.
			for (var i = 0; i < depth; i++) {
				if (e == null) {
					break;
				}

				if (e == ancestor) {
					return true;
				}

				e = e.Superview;
			}

			return false;
		}

		public static void FitButtonWidth(this NSButton button, nfloat height) {
			// Measured against a 10000-point width, then padded by 10 points.
			var d = button.SizeThatFits(new CGSize(10000, height));
			button.SetFrameSize(new CGSize(d.Width + 10, height));
		}

		public static void ClearSelection(this NSTableView table) {
			table.SelectRows(new NSIndexSet(), false);
		}
	}
}
