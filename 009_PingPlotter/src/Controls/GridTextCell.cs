/*
 * Shows one column's text for a route-host entry in a non-editable, non-selectable text view, and
 * also measures text widths for its column. The constructor builds one attribute dictionary
 * (color, paragraph style, font), and both the displayed text and MeasureWidth use it. UpdateRow
 * asks the ColumnDef for the display text and replaces the text storage only when that text
 * changed. UpdateTextColor picks the selected or normal text color from the owning row. An
 * appearance change resets the shared static colors and recolors the cell.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

using Seldevel.Model;

using a;
using AppUi;
using Ui;

namespace Controls
{
    public class GridTextCell : NSTextView, ITextMeasurer
    {
        private ColumnDef column;
        private Events.RouteHostEntry rowData;
        /// <summary>
        /// Static, so every cell shares it. Any cell's appearance change reassigns it for all
        /// cells.
        /// </summary>
        internal static NSColor SelectedHighlightColor = NSColor.AlternateSelectedControlText.ColorWithAlphaComponent(0.95f);
        internal static NSColor DimmedTextColor = NSColor.ControlText.ColorWithAlphaComponent(0.8f);
        private string displayedText;
        protected GridRowView rowView;
        public ColumnDef GetColumn() => column;
        private void SetColumn(ColumnDef value) => column = value;

        public override void ViewDidChangeEffectiveAppearance()
        {
            base.ViewDidChangeEffectiveAppearance();
            // This color is then replaced by UpdateTextColor below, which applies the
            // selection-based color.
            TextColor = NSColor.Text;
            SelectedHighlightColor = NSColor.AlternateSelectedControlText.ColorWithAlphaComponent(0.95f);
            DimmedTextColor = NSColor.ControlText.ColorWithAlphaComponent(0.80f);
            UpdateTextColor();
            NeedsDisplay = true;
        }
        // Default settings
        public const float CellHeight = 18f;

        // text attribute
        private NSMutableDictionary textAttributes;

        public GridTextCell(GridRowView row, ColumnDef def)
        {
            rowView = row;

            CanDrawConcurrently = false;
            DrawsBackground = false;

            SetColumn(def);
            // Each cell built for this column assigns itself as the column's measurer.
            def.TextMeasurer = this;
            Editable = false;
            Selectable = false;

            // Prep the dictionary we later use for the attributed string
            textAttributes = new NSMutableDictionary();
            textAttributes[NSStringAttributeKey.ForegroundColor] = NSColor.Text;

            // Set the default style
            var paragraphStyle = new NSMutableParagraphStyle();
            // Extended and compact columns cut text at the tail and switch to a monospaced system
            // font at the current point size. Other columns cut text in the middle and allow
            // letter tightening before they truncate.
            if (def is ColumnDefExtended || def is CompactColumnDef)
            {
                paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;
                Font = FontHelpers.MonospacedSystemFont(Font.PointSize, null);
            }
            else
            {
                paragraphStyle.TighteningFactorForTruncation = 10;
                paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            }
            paragraphStyle.Alignment = ColumnAlignmentExtensions.ToTextAlignment(def.Align);
            DefaultParagraphStyle = paragraphStyle;

            // A 3-point vertical inset inside the 18-point minimum height.
            TextContainerInset = new CGSize(0,(nfloat)3f);

            TextColor = NSColor.Text;
            Alignment = ColumnAlignmentExtensions.ToTextAlignment(def.Align);
            textAttributes.Add(NSStringAttributeKey.ParagraphStyle, paragraphStyle);
            // Added after the font may have been replaced above, so measured and displayed text
            // use the final font.
            textAttributes.Add(NSStringAttributeKey.Font, Font);
            MinSize = new CGSize(0f, CellHeight);
            UpdateTextColor();
        }
        /// <summary>
        /// Measures the width of a string in points when drawn with the current settings.
        /// </summary>
        public float MeasureWidth(ColumnDef def, string text)
        {
            // The def argument is not used. The width comes from the shared attributes, so it
            // follows the current font and paragraph style.
            var assumedIdealSize = new NSAttributedString(
                text,
                textAttributes);

            var idealSize = assumedIdealSize.Size;

            return (float)idealSize.Width;
        }

        public override NSView HitTest(CGPoint aPoint) {
            // Returning null lets clicks fall through to the row and table. Subclasses that need
            // normal hit testing can call HitTestBase.
            return null;
        }

        protected NSView HitTestBase(CGPoint aPoint)
        {
            return base.HitTest(aPoint);
        }

        public virtual void UpdateRow(Events.RouteHostEntry subject) {
            rowData = subject;
            // A null entry is stored, but the text already displayed is left as it was.
            if (rowData is null) {
                return;
            }
            string text = GetColumn().GetDisplayText(rowData);
            // The text storage is replaced only when the display text actually differs, which
            // avoids needless relayout.
            if (displayedText != text)
            {
                ((NSMutableAttributedString)TextStorage).SetString(new NSAttributedString(text, textAttributes));
                displayedText = text;
            }
        }

        public virtual void UpdateTextColor()
        {
            // Depends on rowView having been set in the constructor before this is first called.
            NSColor textColor = (rowView.Selected) ?
                NSColor.AlternateSelectedControlText :
                NSColor.ControlText;
            textAttributes[NSStringAttributeKey.ForegroundColor] = textColor;
            // Redraws only when the color actually changes.
            if (textColor != TextColor)
            {
                TextColor = textColor;
                NeedsDisplay = true;
            }
        }
    }
}
