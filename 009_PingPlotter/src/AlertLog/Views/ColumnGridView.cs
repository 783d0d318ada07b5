/*
 * A table row view that creates one text cell per column on demand, styles two special columns
 * (found by names from StringTable) and draws a filled background with an optional top rule.
 * GetOrCreateCell builds each cell once and stores it in the dictionary from GetCells, keyed by
 * column index. UpdateRow then passes row data to each stored cell except three columns that get
 * their text in other ways. SetRightText and SetCenteredText write straight into the saved
 * hostAddressCell and hopTextCell, so they have no effect until GetOrCreateCell has made those
 * cells. ShowsTopRule sets the flag that DrawBackground reads through GetRowHeight.
 */
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;
using NGraphics;
using Seldevel;
using App.Platform;
using Seldevel.Model;
using Color = NGraphics.Color;

namespace AlertLog.Views
{
    public class ColumnGridView : Controls.GridRowView
    {

        /// <summary>
        /// When true, DrawBackground strokes a line along the row's y = 0 edge. It is changed only
        /// through ShowsTopRule.
        /// </summary>
        private bool showsTopRule;
        private AutoSizeTextView hopTextCell;
        private AutoSizeTextView hostAddressCell;

        /// <summary>
        /// The new modifier hides a base member of the same name. A call made through a base-typed
        /// reference reaches the base version, not this flag.
        /// </summary>
        public new bool GetRowHeight()
        {
            return showsTopRule;
        }
        public void ShowsTopRule(bool isLineHighlighted)
        {
            // Redraw is requested only when the value changes, so repeated calls with the same
            // value cause no repaint.
            if (showsTopRule != isLineHighlighted)
            {
                showsTopRule = isLineHighlighted;
                NeedsDisplay = true;
            }
        }

        public ColumnGridView(GridType gridType, Seldevel.Settings.DisplaySettings displaySettings, ErrorReporting.ColumnDefList columnDefRegistry, Controls.GridRowView.ColumnIndexMapper columnIndexMapper, Controls.ItemComparer itemComparer) : base(gridType, displaySettings, columnDefRegistry, columnIndexMapper, itemComparer)
        {
        }

        public override Controls.GridTextCell GetOrCreateCell(int colIndex)
        {
            Controls.GridTextCell cell;
            // A cell that already exists is returned as stored, so the styling below runs once per
            // column index.
            if (!GetCells().TryGetValue(colIndex, out cell))
            {
                var colDef = columnDefs[colIndex];
                cell = new AutoSizeTextView(this, colDef);

                // This styling applies only in Summary grids. The cell is centred, truncated at
                // the tail, drawn at 60% opacity and kept for SetRightText.
                if (colDef.Name == StringTable.GetString584() && gridType == GridType.Summary)
                {
                    hostAddressCell = (AutoSizeTextView)cell;
                    Controls.GridTextCell c = cell;
                    NSMutableParagraphStyle NsMutableParagraphStyle2 = new NSMutableParagraphStyle();
                    NsMutableParagraphStyle2.LineBreakMode = NSLineBreakMode.TruncatingTail;
                    NsMutableParagraphStyle2.Alignment = NSTextAlignment.Center;
                    NsMutableParagraphStyle2.TighteningFactorForTruncation = 0;
                    c.DefaultParagraphStyle = NsMutableParagraphStyle2;
                    cell.Alignment = NSTextAlignment.Center;
                    cell.TextColor = cell.TextColor.ColorWithAlphaComponent(0.6f);
                    hostAddressCell.SetHighlighted(true);
                }

                // This cell's value is set here on creation only, because UpdateRow skips this
                // column afterwards.
                if (colDef.Name == StringTable.az())
                {
                    cell.Value = gridType == GridType.SingleTarget ? LocalizationResources.Strings.TraceGraphRoundTrip : StringTable.M();
                    cell.Alignment = NSTextAlignment.Right;
                    cell.Font = NSFont.BoldSystemFontOfSize(cell.Font.PointSize);
                }

                else if (colDef.Name == StringTable.GetString585())
                {
                    // The saved reference lets SetCenteredText replace this cell's text later.
                    hopTextCell = (AutoSizeTextView)cell;
                    Controls.GridTextCell c = cell;
                    NSMutableParagraphStyle NsMutableParagraphStyle1 = new NSMutableParagraphStyle();
                    NsMutableParagraphStyle1.LineBreakMode = NSLineBreakMode.TruncatingTail;
                    NsMutableParagraphStyle1.Alignment = NSTextAlignment.Right;
                    NsMutableParagraphStyle1.TighteningFactorForTruncation = 0;
                    c.DefaultParagraphStyle = NsMutableParagraphStyle1;
                    cell.Alignment = NSTextAlignment.Right;
                    hopTextCell.SetSelected(true);
                    // The range spans the whole current value, for example (0, 5) for a
                    // five-character value.
                    hopTextCell.SetTextColor(NSColor.Text, new NSRange(0, hopTextCell.Value.Length));
                }

                // Added only on the creation path, so each column index is stored at most once.
                GetCells().Add(colIndex, cell);
            }
            return cell;
        }

        public override void UpdateRow(Events.RouteHostEntry row)
        {
            SetRowData(row);

            foreach (var c in GetCells())
            {
                // This is checked per cell after SetRowData, so a null row blanks every stored
                // cell.
                if (GetRowData() == null)
                {
                    c.Value.Value = string.Empty; // set string.empty so we can resize the row height back to original height
                }
                else
                {
                    // These three columns are skipped so that row data does not overwrite text set
                    // at creation or through SetCenteredText.
                    if ((c.Value.GetColumn().Name == StringTable.GetString585()) ||  // handled in SetCenteredText()
                        (c.Value.GetColumn().Name == StringTable.GetString586()) ||
                        (c.Value.GetColumn().Name == StringTable.az()))              // handled above for first population
                        continue;

                    c.Value.UpdateRow(GetRowData());
                }
            }
        }

        public void SetRightText(string value)
        {
            // Returns quietly if the cell was never created, for example in a grid that is not a
            // Summary grid.
            if (hostAddressCell == null)
                return;
            hostAddressCell.Value = value;
        }

        public void SetCenteredText(string value)
        {
            if (hopTextCell == null)
                return;
            hopTextCell.Value = value;
            // The colour range follows the new text length, so it is reapplied on every change.
            hopTextCell.SetTextColor(AppKit.NSColor.Text, new NSRange(0, value.Length));
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            CGContext g = NSGraphicsContext.CurrentContext.GraphicsPort;

            g.SetFillColor(NSColor.WindowBackground.CGColor);
            g.FillRect(Bounds);

            // The rule is stroked after the fill so it sits on top. It is a 2-point blue line (0,
            // 0, 0.72) across the full width.
            if (GetRowHeight())
            {
                g.MoveTo(0, 0);
                g.AddLineToPoint(Bounds.Width, 0);
                g.SetStrokeColor(Assets.CoreColorExtensions.ToCGColor(Caching.Color2.FromFloatRgba(0f, 0f, 0.72f, 1f)));
                g.SetLineWidth(2f);
                g.StrokePath();
            }
        }

    }

}
