/*
 * Grid cell text view with no background and a fixed size. It holds highlighted and selected flags
 * that are set from outside, and it skips drawing while selected if its text overflows the column.
 */
using AppKit;
using CoreGraphics;
using Controls;
using Seldevel.Model;

namespace AlertLog.Views
{
		public class AutoSizeTextView : GridTextCell
		{
				bool highlighted;
				bool selected;

				public AutoSizeTextView (GridRowView row, ColumnDef columnDef) : base (row, columnDef)
				{
						DrawsBackground = false;

						VerticallyResizable = false;
						HorizontallyResizable = false;
				}

				public new bool GetColumn ()
				{
						return highlighted;
				}

				public void SetHighlighted (bool value)
				{
						highlighted = value;
				}

				public bool IsSelected ()
				{
						return selected;
				}

				public void SetSelected (bool value)
				{
						selected = value;
				}

				public override void DrawRect (CGRect rect)
				{
						// Usable width is the container width minus line padding on both sides: a
						// 100-wide container with padding 5 leaves 90, so selected text measuring
						// 91 is not drawn.
						if (IsSelected () && TextContainer.Size.Width - TextContainer.LineFragmentPadding * 2 < AttributedString.GetSize ().Width) {
								// a selected value that is wider than the column is not drawn
								return;
						}
						base.DrawRect (rect);
				}
		}
}
