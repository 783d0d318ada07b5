/*
 * Draws a table header cell's caption pinned to the right edge of its frame rather than using the
 * standard cell text. SetCaption stores the text and asks the view that last drew the cell to
 * redisplay. DrawWithFrame records that view, draws the base cell, then lays the adjusted caption
 * over it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using App.Platform;
using Controls;

namespace Ui
{
    public class RightAlignedHeaderCell : NSTableHeaderCell
    {
        public string GetCaption()
        {
            return caption;
        }

        public void SetCaption(string a)
        {
            if (caption != a)
            {
                caption = a;
                // Holds the view from the most recent DrawWithFrame; it stays null until the cell
                // has drawn once, so a caption change before then only updates the field.
                NSView c = lastControlView;
                if (c == null)
                {
                    return;
                }

                Controls.ViewExtensions.MarkNeedsDisplay(c);
            }

        }

        private string caption = StringTable.M();

        public RightAlignedHeaderCell(IntPtr a) : base(a)
        {
        }

        public RightAlignedHeaderCell()
        {
            this.StringValue = string.Empty;
        }

        public override void DrawWithFrame(CGRect a, NSView c)
        {
            lastControlView = c;
            base.DrawWithFrame(a, c);
            string d = this.GetCaption();

            // A caption equal to this table value is treated as blank, so no suffix is added to it
            // below.
            if (d == StringTable.cO())
            {
                d = string.Empty;
            }

            if (d != string.Empty)
            {
                d = d + StringTable.aU();
            }

            string l = d;
            NSStringAttributes m = new NSStringAttributes()
            {
                Font = this.Font,
                ForegroundColor = this.TextColor
            };
            // n and m refer to the same attributes object, so the paragraph style set through n
            // applies to the string built from m.
            NSStringAttributes n = m;
            NSMutableParagraphStyle o = new NSMutableParagraphStyle
            {
                Alignment = NSTextAlignment.Center
            };
            n.ParagraphStyle = o;
            NSAttributedString e = new NSAttributedString(l, m);
            CGSize i = e.Size;

            CGRect j = new CGRect(a.Right - i.Width, a.Y, i.Width, a.Height);
            // Vertical centering offset. For a 20-point-high frame and 14-point-high text, k is 3,
            // so the text sits 3 points lower than the frame's top.
            nfloat k = (j.Height - i.Height) / 2;

            j.Y += k;
            // The same offset moves the text left, making the right inset match the vertical
            // padding.
            j.X -= k;

            e.DrawString(j);
        }

        private NSView lastControlView;
    }
}
