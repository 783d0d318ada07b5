/*
 * Table row view that lazily creates and caches one cell view per column for a single route-host
 * entry. ViewAtColumn maps the table's column number through a mapper delegate. GetOrCreateCell
 * then picks the cell class from the ColumnDef type, records recognised cells in typed fields,
 * fills the new cell with the current entry and caches it. UpdateRow stores a new entry and pushes
 * it to every cached cell. The Selected setter recolors the cells. The row paints its own
 * background and selection. Single-target rows are 19 points high with a bottom border, other rows
 * 18. Row-changed events from the Ik column cell are forwarded to listeners registered here.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

using AlertLog.Views;
using App.Platform;
using AppShell;
using a;
using c;
using Menus;
using Seldevel.Settings;
using Seldevel.Model;

namespace Controls
{
    public class GridRowView : NSTableRowView
    {
        /// <summary>
        /// Set once in the constructor: 19 for SingleTarget grids, 18 for others.
        /// </summary>
        private float rowHeight;

        /// <summary>
        /// Keyed by the mapped column index, that is the columnDefs index, not the table's column
        /// number.
        /// </summary>
        private Dictionary<int, GridTextCell> cells = new Dictionary<int, GridTextCell>();
        /// <summary>
        /// Multicast delegate changed only through the compare-exchange loops below.
        /// </summary>
        private Action<GridRowView> rowChanged;
        private GridCellView idColumn;
        private GridTextCell firstCell;
        private IkColumnCell ikColumn;
        private GridTextCell secondCell;
        private GridTextCell twelfthCell;
        private GridTextCell thirdCell;
        private GridTextCell fourthCell;
        private GridTextCell fifthCell;
        private GridTextCell sixthCell;
        private GridTextCell seventhCell;
        private GridTextCell eighthCell;
        private GridTextCell ninthCell;
        private GridTextCell tenthCell;
        private GridTextCell eleventhCell;
        private GraphCell graphCell;
        private Events.RouteHostEntry rowData;
        /// <summary>
        /// Indexed by the values that columnIndexMapper returns.
        /// </summary>
        protected ErrorReporting.ColumnDefList columnDefs;
        private ColumnIndexMapper columnIndexMapper;
        protected GridType gridType;
        private ItemComparer comparer;

        public readonly DisplaySettings DisplayOptions;
        public float GetRowHeight() => rowHeight;
        protected void SetRowHeight(float j) => rowHeight = j;
        public Dictionary<int, GridTextCell> GetCells() => cells;
        /// <summary>
        /// Reads the current delegate, combines the new handler with it, and stores the result only
        /// if the field still holds the value that was read. If another write got in between,
        /// CompareExchange returns the newer value and the loop retries from it.
        /// </summary>
        public void AddRowChangedHandler(Action<GridRowView> j)
        {
            Action<GridRowView> action, action2;
            action = rowChanged;
            do
            {
                action2 = action;
                var value = (Action<GridRowView>)Delegate.Combine(action2, j);
                action = System.Threading.Interlocked.CompareExchange(ref rowChanged, value, action2);
            }
            while (!ReferenceEquals(action, action2));
        }

        /// <summary>
        /// Uses the same retry loop as AddRowChangedHandler. Removing the last handler leaves
        /// rowChanged null, which OnRowChanged's null-conditional call handles.
        /// </summary>
        public void RemoveRowChangedHandler(Action<GridRowView> j)
        {
            Action<GridRowView> action, action2;
            action = rowChanged;
            do
            {
                action2 = action;
                var value = (Action<GridRowView>)Delegate.Remove(action2, j);
                action = System.Threading.Interlocked.CompareExchange(ref rowChanged, value, action2);
            }
            while (!ReferenceEquals(action, action2));
        }
        public GridCellView GetIdColumn() => idColumn;
        protected void SetIdColumn(GridCellView j) => idColumn = j;
        public GridTextCell GetFirstCell() => firstCell;
        protected void SetFirstCell(GridTextCell j) => firstCell = j;
        public IkColumnCell GetIkColumn() => ikColumn;
        protected void SetIkColumn(IkColumnCell j) => ikColumn = j;
        public GridTextCell GetSecondCell() => secondCell;
        protected void SetSecondCell(GridTextCell j) => secondCell = j;
        public GridTextCell GetTwelfthCell() => twelfthCell;
        protected void SetTwelfthCell(GridTextCell j) => twelfthCell = j;
        public GridTextCell GetThirdCell() => thirdCell;
        protected void SetThirdCell(GridTextCell j) => thirdCell = j;
        public GridTextCell GetFourthCell() => fourthCell;
        protected void SetFourthCell(GridTextCell j) => fourthCell = j;
        public GridTextCell GetFifthCell() => fifthCell;
        protected void SetFifthCell(GridTextCell j) => fifthCell = j;
        public GridTextCell GetSixthCell() => sixthCell;
        protected void SetSixthCell(GridTextCell j) => sixthCell = j;
        public GridTextCell GetSeventhCell() => seventhCell;
        protected void SetSeventhCell(GridTextCell j) => seventhCell = j;
        public GridTextCell GetEighthCell() => eighthCell;
        protected void SetEighthCell(GridTextCell j) => eighthCell = j;
        public GridTextCell GetNinthCell() => ninthCell;
        protected void SetNinthCell(GridTextCell j) => ninthCell = j;
        public GridTextCell GetTenthCell() => tenthCell;
        protected void SetTenthCell(GridTextCell j) => tenthCell = j;
        public GridTextCell GetEleventhCell() => eleventhCell;
        protected void SetEleventhCell(GridTextCell j) => eleventhCell = j;
        public GraphCell GetGraphCell() => graphCell;
        protected void SetGraphCell(GraphCell j) => graphCell = j;
        public Events.RouteHostEntry GetRowData() => rowData;
        protected void SetRowData(Events.RouteHostEntry j) => rowData = j;

        public GridRowView(
            GridType grid
            ,DisplaySettings settings
            ,ErrorReporting.ColumnDefList columns
            ,ColumnIndexMapper columnResolver
            ,ItemComparer host
        )
        {
            DisplayOptions = settings;

            comparer = host;
            gridType = grid;
            columnDefs = columns;
            columnIndexMapper = columnResolver;
            SetRowHeight((grid == GridType.SingleTarget) ? 19 : 18);
        }

        public override bool Selected
        {
            get => base.Selected;
            set
            {
                // Skips the recolor and redraw when the value is unchanged.
                if (base.Selected != value)
                {
                    base.Selected = value;
                    // Must follow the base assignment, because each cell's UpdateTextColor reads
                    // rowView.Selected to choose its color.
                    RefreshCellColors();
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Search through all cached cells to find an appropriate reusable cell.
        /// </summary>
        public virtual GridTextCell GetOrCreateCell(int columnIndex)
        {
            GridTextCell cell;
            // A cached cell is returned as is. Data reaches it through UpdateRow, not here.
            if (GetCells().TryGetValue(columnIndex, out cell))
            {
                return cell;
            }

            // The ColumnDef's runtime type chooses the cell class. Graph, id and Ik cells are also
            // kept in their own fields.
            ColumnDef coldef = columnDefs[columnIndex];
            if (coldef is GraphColumnDef)
            {
                var newGraphCell = new GraphCell(gridType, this, coldef);
                SetGraphCell(newGraphCell);
                cell = newGraphCell;
            }
            else if (coldef is IdColumnDef)
            {
                var idCell = new GridCellView(gridType, this, coldef);
                SetIdColumn(idCell);
                cell = idCell;
            }
            else if (coldef is IkColumnDef)
            {
                var ikCell = new IkColumnCell(gridType, this, coldef);
                SetIkColumn(ikCell);
                cell = ikCell;
                // Forwards the Ik cell's row-changed events to this row's own listeners through
                // OnRowChanged.
                GetIkColumn().AddRowChangedHandler(OnRowChanged);
            }
            else
            {
                // Plain text cell. Its column name is compared with StringTable entries to record
                // it in the matching field. A name with no match is still cached, just not kept in
                // a field.
                cell = new GridTextCell(this, coldef);
                string name = coldef.Name;
                if (name == StringTable.aZ())
                {
                    SetFirstCell(cell);
                }
                else if (name == StringTable.az())
                {
                    SetSecondCell(cell);
                }
                else if (name == StringTable.BA())
                {
                    SetThirdCell(cell);
                }
                else if (name == StringTable.Ba())
                {
                    SetFourthCell(cell);
                }
                else if (name == StringTable.BB())
                {
                    SetFifthCell(cell);
                }
                else if (name == StringTable.Bb())
                {
                    SetSixthCell(cell);
                }
                else if (name == StringTable.BC())
                {
                    SetSeventhCell(cell);
                }
                else if (name == StringTable.Bc())
                {
                    SetEighthCell(cell);
                }
                else if (name == StringTable.BD())
                {
                    SetNinthCell(cell);
                }
                else if (name == StringTable.Bd())
                {
                    SetTenthCell(cell);
                }
                else if (name == StringTable.BE())
                {
                    SetEleventhCell(cell);
                }
                else if (name == StringTable.ap())
                {
                    // Result waits for the task to finish on the calling thread. The cell is kept
                    // in the twelfth field only when the server reports true, but it is cached
                    // either way.
                    bool result = AppDelegate.PingServer().IsMagnetoEnabledAsync().Result;
                    if (result)
                    {
                        SetTwelfthCell(cell);
                    }
                }
            }
            // If the row already has an entry, the new cell is filled at once. Otherwise it waits
            // for the next UpdateRow.
            if (GetRowData() != null)
            {
                cell.UpdateRow(GetRowData());
            }
            // Add cannot meet a duplicate key here, because TryGetValue above already returned for
            // cached indexes.
            GetCells().Add(columnIndex, cell);
            return cell;
        }
        /// <summary>
        /// Whenever a new session is available we should fix the columns right away.
        /// </summary>
        public virtual void UpdateRow(Events.RouteHostEntry session)
        {
            // Stored first, so cells created later by GetOrCreateCell start with the same entry.
            SetRowData(session);
            foreach(var entry in GetCells()) {
                entry.Value.UpdateRow(GetRowData());
            }
        }

        /// <summary>
        /// Example: if the mapper turns table column 2 into 5, columnDefs[5] defines the cell and
        /// the cell is cached under key 5.
        /// </summary>
        public override NSView ViewAtColumn(nint column) => GetOrCreateCell(columnIndexMapper((int)column));

        public delegate int ColumnIndexMapper(int c);

        public override void DrawBackground(CGRect dirtyRect)
        {
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SetFillColor(NSColor.ControlBackground.CGColor);
            context.FillRect(Bounds);
            // The border is a 2-point line at y = Bounds.Height in a fixed color that does not
            // follow appearance. The stroke is centered on that line, so only half of it lies
            // within Bounds.
            if (gridType == GridType.SingleTarget) {
                // Draw a bottom border
                context.MoveTo(0f,Bounds.Height);
                context.AddLineToPoint(Bounds.Width,Bounds.Height);
                context.SetStrokeColor(Assets.CoreColorExtensions.ToCGColor(Caching.Color2.FromFloatRgba(0,0,0.72f, 1)));
                context.SetLineWidth((nfloat)2f);
                context.StrokePath();
            }
        }

        public override void DrawSelection(CGRect dirtyRect)
        {
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            // Selected in the key window uses AlternateSelectedControl. Selected in another window
            // uses SecondarySelectedControl. Unselected rows use ControlBackground.
            NSColor selectionColor = (Selected) ?
                (
                    Window.IsKeyWindow ?
                    NSColor.AlternateSelectedControl :
                    NSColor.SecondarySelectedControl
                ) : NSColor.ControlBackground;

            context.SetFillColor(selectionColor.CGColor);
            CGRect selectiveRoundedCellRect = Bounds;
            // Fills only an 18-point band from the Bounds origin, matching GraphCell's drawing
            // height. In a 19-point row the remaining point keeps the background fill.
            selectiveRoundedCellRect.Height = (nfloat)18f;
            context.FillRect(selectiveRoundedCellRect);
        }

        /// <summary>
        /// Any grids that reuse columns based on NS base colors will need to be reset after.
        /// </summary>
        public void RefreshCellColors()
        {
            // Recomputes each cached cell's text color from the row's current selection state.
            foreach (var entry in GetCells())
            {
                entry.Value.UpdateTextColor();
            }
        }

        private void OnRowChanged(GridRowView j)
        {
            // Does nothing when no listener is registered.
            rowChanged?.Invoke(j);
        }

    }
}
