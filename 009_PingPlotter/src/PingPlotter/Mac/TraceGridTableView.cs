/*
 * Shows one table row per traced host, followed by one extra round-trip row, with the columns
 * built from a list of column definitions. Callers push data through UpdateRows, AddRow and
 * RemoveRow, which keep the _rows list of row views in step and call ReloadData. The
 * GridTableSource callbacks (GetRowCount, GetRowView, GetViewForItem, GetRowHeight,
 * ShouldSelectRow) then hand those same cached views back to AppKit. Each column remembers its
 * position in the definition list, so cells can still be found after the user drags columns into a
 * new order. The header menu toggles columns and is reordered to match them, and host-registry
 * trace events switch row visibility on the main thread.
 */
namespace PingPlotter.Mac
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Foundation;
    using AppKit;
    using CoreGraphics;
    using Controls;
    using ViewExtensions = Controls.ViewExtensions;
    using Ui;
    using AppUi;
    using AppShell;
    using AlertLog.Views;
    using App.Platform;
    using a;
    using Seldevel.Model;
    using Seldevel.ViewModel;
    using Seldevel.Settings;

    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class TraceGridTableView : NSTableView
    {
        /// <summary>
        /// Links each table column to its definition; Layout copies live column widths back into
        /// these definitions.
        /// </summary>
        private Dictionary<NSTableColumn, ColumnDef> _columnDefMap = new Dictionary<NSTableColumn, ColumnDef>();
        /// <summary>
        /// Holds each column's index in _colDefs, fixed once in SetupColumns. GetViewForItem and
        /// ColumnReMap use it to turn a column's current display position back into its definition
        /// position.
        /// </summary>
        private Dictionary<NSTableColumn, int> _columnOriginalIndexes = new Dictionary<NSTableColumn, int>();
        /// <summary>
        /// Holds one view per data row, where list index i is table row i. The round-trip row is
        /// never in this list.
        /// </summary>
        private List<GridRowView> _rows = new List<GridRowView>();

        public event RowDoubleClickedDelegate RowDoubleClicked;
        public event RowSelectionChangedDelegate RowSelectionChanged;
        public event SortRequestDelegate SortRequest;
        public event RowCountChangedDelegate RowCountChanged;
        public event Action<Events.RouteHostEntry> OpenTargetWindowRequest;

        public IsTargetHostDelegate IsTargetHost { get; set; }
        public Func<IHost> GetTargetHost { get; set; }

        public ActionMenuItem CustomizeColumnsMenu { get; private set; }
        public RightAlignedHeaderCell LatencyCellHeader { get; private set; }

        public List<GridRowView> Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// Shown as the table row just after the last data row. GetRowCount reserves a slot for it
        /// and GetRowView returns it for index _rows.Count.
        /// </summary>
        private ColumnGridView _roundTripRow;
        private HostMenuBase _tableRowMenu;
        /// <summary>
        /// Kept so RedrawLatencyCellBackgrounds can rebuild the header caption without being passed
        /// the latency again.
        /// </summary>
        private float _lastMaxRouteLatency;
        private ErrorReporting.ColumnDefList _colDefs;
        private ErrorReporting.ColumnDefList _defaultColumnDefs;
        private Events.HostRegistry _tgvmCollection;
        private GridType _gridType;
        /// <summary>
        /// Guards SortDescriptorsChanged against re-entry while it assigns SortDescriptors itself.
        /// </summary>
        private bool _isSortDescriptorChanging;
        /// <summary>
        /// Holds the name of the column last sorted descending, or null; it lets a third click on
        /// that column clear the sort.
        /// </summary>
        private string _lastSortDescriptor;
        private readonly DisplaySettings _displaySettings;
        /// <summary>
        /// The order matters here. CustomizeColumnsMenu must exist before SetupColumns, which
        /// appends one toggle item per column to it. The reset item and separator are added first,
        /// so they stay ahead of the toggle items that SyncMenuItemsToColumnStates counts past.
        /// Source is assigned only after the columns exist.
        /// </summary>
        public TraceGridTableView(GridType gridType, DisplaySettings displaySettings, ErrorReporting.ColumnDefList colDefs, ErrorReporting.ColumnDefList defaultColumnDefs, Events.HostRegistry tgvmCollection)
        {
            this.CanDrawConcurrently = true;

            _displaySettings = displaySettings;
            _colDefs = colDefs;
            _defaultColumnDefs = defaultColumnDefs;
            _tgvmCollection = tgvmCollection;
            _gridType = gridType;
            // The index callback uses _rows.IndexOf, so for this row, which is not in _rows, it
            // yields -1.
            _roundTripRow = new ColumnGridView(gridType, displaySettings, colDefs, ColumnReMap, r => _rows.IndexOf(r));
            CustomizeColumnsMenu = new ActionMenuItem(null, SyncMenuItemsToColumnStates) { AutoEnablesItems = false };
            CustomizeColumnsMenu.AddItem(new NSMenuItem(StringTable.ResetColumnLayout(), (s, e) => { ResetColumnDefaults(); }) { Enabled = true, State = NSCellStateValue.Off });
            CustomizeColumnsMenu.AddItem(NSMenuItem.SeparatorItem);
            SetupColumns();

            // Zero spacing lets adjacent cells touch, with no gap between columns or rows.
            IntercellSpacing = new CGSize(0, 0);
            RowSizeStyle = NSTableViewRowSizeStyle.Custom;
            AllowsColumnResizing = true;

            // Every data-source and delegate question AppKit asks is routed to the private methods
            // of this class.
            Source = new GridTableSource(GetViewForItem, GetRowCount, GetRowHeight, ShouldSelectRow, GetRowView, SortDescriptorsChanged, SelectionChanged, SelectionIsChanging);
            HeaderView.Menu = CustomizeColumnsMenu;
            this.DoubleClick += TraceGridTable_DoubleClick;

            this.ReloadData();

            tgvmCollection.OnTrace += tgvmCollection_CollectionChanged;
        }

        /// <summary>
        /// Clears the round-trip row: hides its top rule, drops its data and blanks its centered
        /// text.
        /// </summary>
        public void Reset()
        {
            _roundTripRow.ShowsTopRule(false);
            _roundTripRow.UpdateRow(null);
            _roundTripRow.SetCenteredText(String.Empty);
        }

        /// <summary>
        /// Handles registry trace events. The work is posted to the main thread because it touches
        /// row views. A row matches when both its collector ID and its host ID equal the event
        /// tracker's. Visible is written, and the row redrawn, only when it differs from
        /// args.Activated.
        /// </summary>
        private void tgvmCollection_CollectionChanged(Events.RegistryEventArgs args)
        {
            this.BeginInvokeOnMainThread(() =>
                {
                    foreach (GridRowView row in _rows)
                    {
                        if (row.GetRowData()?.Collector?.CollectorID == args.Tracker.GetCollector()?.CollectorID)
                        {
                            if (row.GetRowData()?.Host.HostID == args.Tracker.GetHost2().HostID)
                            {
                                bool reloadOnChange = !(row.GetRowData().Visible == args.Activated);
                                if (reloadOnChange)
                                {
                                    row.GetRowData().Visible = args.Activated;
                                    row.UpdateRow(row.GetRowData());
                                }
                            }
                        }
                    }
                });
        }
        public void SetRowContextMenu(HostMenuBase menu)
        {
            _tableRowMenu = menu;
        }

        /// <summary>
        /// Raises RowSelectionChanged before the base class processes the click, so handlers see
        /// the selection as it was before this click; SelectionChanged reports the new selection
        /// afterwards.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (RowSelectionChanged != null)
                RowSelectionChanged(this.GetSelectedRows());

            base.MouseDown(theEvent);
        }

        /// <summary>
        /// Turns header clicks into SortRequest events that cycle ascending, descending, then
        /// unsorted. Example: the first click gives Ascending true with _lastSortDescriptor null,
        /// so the request is (colDef, true). The second gives Ascending false, which stores the
        /// name and requests (colDef, false). The third gives Ascending true with a matching name,
        /// which clears the descriptors and requests (null, true).
        /// </summary>
        private void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            // Assigning SortDescriptors below can trigger this callback again; the flag makes that
            // nested call return at once.
            if (_isSortDescriptorChanging)
                return;

            try
            {
                _isSortDescriptorChanging = true;

                NSSortDescriptor sortDescr = SortDescriptors.FirstOrDefault();
                ColumnDef colDef = _colDefs.GetByName(sortDescr?.Key);

                // This holds the descriptor's Ascending flag, which is passed on as the delegate's
                // ascending argument.
                bool desc = sortDescr.Ascending;

                if ((_lastSortDescriptor == colDef.Name) && desc)
                {
                    _lastSortDescriptor = null;
                    colDef = null;
                    desc = true;
                    this.SortDescriptors = new NSSortDescriptor[0];
                }
                else
                {
                    _lastSortDescriptor = desc ? null : colDef.Name;
                    this.SortDescriptors = new NSSortDescriptor[] { sortDescr };
                }

                if (SortRequest != null)
                    SortRequest(colDef, desc);
            }
            finally
            {
                _isSortDescriptorChanging = false;
            }
        }

        /// <summary>
        /// Maps a table row index to its view. Example: with 5 data rows, rows 0 to 4 come from
        /// _rows and row 5 is the round-trip row.
        /// </summary>
        private GridRowView GetRowView(NSTableView tableView, nint row)
        {
            if (row == (nint)_rows.Count)
                return _roundTripRow;

            return _rows[(int)row];
        }

        private NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // The same lookup serves the round-trip row, so its cells are created in the same way
            // as those of data rows.
            GridRowView rowView = GetRowView(tableView, row);

            // Map the column to its original index.
            int columnPos = _columnOriginalIndexes[tableColumn];

            // Get the corresponding table cell and return it.
            var cv = rowView.GetOrCreateCell(columnPos);

            return cv;
        }

        public override void RowViewAdded(NSTableRowView rowView, nint row)
        {
            base.RowViewAdded(rowView, row);
        }

        /// <summary>
        /// ClickedRow is -1 on empty space. The bounds check skips both that case and the
        /// round-trip row, and the clicked row becomes the only selection before the event is
        /// raised.
        /// </summary>
        private void TraceGridTable_DoubleClick(object sender, EventArgs e)
        {
            int row = (int)this.ClickedRow;

            if (row >= 0 && row < _rows.Count)
            {
                GridRowView r = _rows[row];

                this.SelectRow(row, false);

                if (r.GetRowData() != null)
                {
                    if (RowDoubleClicked != null)
                        RowDoubleClicked(r.GetRowData());
                }
            }
        }

        /// <summary>
        /// Returns the column's current display position, found by identifier, so it changes when
        /// columns are reordered, unlike _columnOriginalIndexes.
        /// </summary>
        public int GetColumnIndex(NSTableColumn col)
        {
            return (int)FindColumn(new NSString(col.Identifier));
        }

        /// <summary>
        /// Builds one table column per definition. Each column's identifier is def.Name, which is
        /// how ResetColumnDefaults, ApplyColumnDisplayStates and UpdateAgentColumn find columns
        /// later.
        /// </summary>
        private void SetupColumns()
        {
            for (int i = 0; i < _colDefs.Count; i++)
            {
                ColumnDef def = _colDefs[i];

                NSTableColumn column = new NSTableColumn(def.Name);
                column.HeaderCell.StringValue = def.Caption;
                column.Width = (float)def.Width;
                column.HeaderCell.Alignment = NSTextAlignment.Center;
                column.HeaderToolTip = def.Hint;
                column.Hidden = !def.Visible;

                // Only summary grids are sortable, and a first click on a header sorts ascending.
                if (_gridType == GridType.Summary)
                    column.SortDescriptorPrototype = new NSSortDescriptor(def.Name, true);

                // A graph column gets a right-aligned header cell whose caption shows the latency
                // scale; if several definitions are graph columns, LatencyCellHeader ends up as
                // the last one.
                if (def is GraphColumnDef)
                {
                    LatencyCellHeader = new RightAlignedHeaderCell();
                    column.HeaderCell = LatencyCellHeader;
                }

                ColumnToggleMenuItem colToggleMenuItem = new ColumnToggleMenuItem();
                colToggleMenuItem.Title = def.MenuCaption;
                colToggleMenuItem.ColumnDef = def;
                colToggleMenuItem.TableColumn = column;

                CustomizeColumnsMenu.AddItem(colToggleMenuItem);
                colToggleMenuItem.State = column.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
                // The lambda captures this iteration's column and menu item, so each toggle flips
                // only its own column and keeps its check state in step.
                colToggleMenuItem.Activated += (sender, e) => {
                    column.Hidden = !column.Hidden;
                    colToggleMenuItem.State = column.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
                };

                _columnDefMap.Add(column, def);
                _columnOriginalIndexes.Add(column, i);
                AddColumn(column);
            }
        }

        /// <summary>
        /// Puts columns back in default order, width and visibility. Moving each default to
        /// position i in ascending order fixes positions 0, 1, 2 and so on in turn. Defaults with
        /// no matching column are skipped. Widths are written both to the live column and to the
        /// matching definition in _colDefs.
        /// </summary>
        private void ResetColumnDefaults()
        {
            for (int i = 0; i < _defaultColumnDefs.Count; i++)
            {
                ColumnDef defaultColDef = _defaultColumnDefs[i];
                ColumnDef colDef = _colDefs.GetByName(defaultColDef.Name);
                NSTableColumn col = TableColumns().FirstOrDefault(c => c.Identifier == defaultColDef.Name);

                if (col != null)
                {
                    col.Width = (float)(colDef.Width = defaultColDef.Width);
                    col.Hidden = !defaultColDef.Visible;
                    MoveColumn(GetColumnIndex(col), i);
                }
            }

            SyncMenuItemsToColumnStates();
            SizeLastColumnToFit();
        }

        private IList<ColumnToggleMenuItem> GetColumnToggleMenuItems()
        {
            return CustomizeColumnsMenu.Items.OfType<ColumnToggleMenuItem>().ToList();
        }

        /// <summary>
        /// Reorders toggle items to follow the current column order. Items ahead of the first
        /// toggle (the reset item and separator) are counted as an offset. Example: with an offset
        /// of 2, the toggle for the column at display index 3 goes to menu index 5. Each item's
        /// check state is refreshed as well.
        /// </summary>
        private void SyncMenuItemsToColumnStates()
        {
            var menuItems = GetColumnToggleMenuItems();
            int numPrecedingItems = 0;

            foreach (var item in CustomizeColumnsMenu.Items)
            {
                if (item is ColumnToggleMenuItem)
                    break;

                numPrecedingItems++;
            }

            foreach (NSTableColumn col in TableColumns())
            {
                int colIndex = GetColumnIndex(col);
                ColumnToggleMenuItem item = menuItems.FirstOrDefault(m => m.TableColumn == col);

                if (item != null)
                {
                    item.State = col.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;

                    CustomizeColumnsMenu.RemoveItem(item);
                    CustomizeColumnsMenu.InsertItem(item, colIndex + numPrecedingItems);
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of each column's identifier, display position, width and hidden state;
        /// ApplyColumnDisplayStates reads back the same shape.
        /// </summary>
        public Events.ColumnDisplayStateView GetColumnDisplayStates()
        {
            List<ColumnDisplayState> states = new List<ColumnDisplayState>();
            foreach (NSTableColumn c in this.TableColumns())
            {
                ColumnDisplayState state = new ColumnDisplayState
                {
                    ColDefName   = c.Identifier,
                    Index        = this.GetColumnIndex(c),
                    Width        = c.Width,
                    Hidden       = c.Hidden,
                };

                states.Add(state);
            }

            return new Events.ColumnDisplayStateView(states);
        }

        /// <summary>
        /// Restores saved column layouts. States are applied in ascending Index order, so each move
        /// lands after the earlier ones. Names with no definition or no column, matched
        /// case-insensitively, are skipped. An index past the end is clamped: with 8 columns, a
        /// saved index of 10 becomes 7.
        /// </summary>
        public void ApplyColumnDisplayStates(Events.ColumnDisplayStateView displayStates)
        {
            NSTableColumn[] cols = TableColumns();

            foreach (ColumnDisplayState displayState in displayStates.OrderBy(d => d.Index))
            {
                ColumnDef def = _colDefs.GetByName(displayState.ColDefName);

                if (def == null)
                    continue;

                NSTableColumn col = cols.FirstOrDefault(t => string.Equals(t.Identifier, displayState.ColDefName, StringComparison.InvariantCultureIgnoreCase));

                if (col == null)    // we removed this column from Traceroute.Mac but the old settings may still have it.
                    continue;

                col.Hidden = displayState.Hidden;
                col.Width = (float)displayState.Width;
                nint index = (nint)Math.Min((long)(this.ColumnCount - 1), displayState.Index);

                MoveColumn(this.FindColumn((NSString)col.Identifier), index);
            }

            // Runs after the saved states, so the agent column's visibility always follows the app
            // configuration rather than the saved Hidden flag.
            UpdateAgentColumn();
            this.SyncMenuItemsToColumnStates();
        }

        /// <summary>
        /// The caption is the fixed scale when one is set, otherwise the rounded last maximum.
        /// Example: a scale of 0 and a maximum of 123.6 give "124". The graph and ID cells of every
        /// data row are then marked for redraw.
        /// </summary>
        public void RedrawLatencyCellBackgrounds()
        {
            LatencyCellHeader.SetCaption((_displaySettings.ScaleSampleTimesMS > 0 ? _displaySettings.ScaleSampleTimesMS : Math.Round(_lastMaxRouteLatency)).ToString());

            foreach (GridRowView r in _rows)
            {
                ViewExtensions.MarkNeedsDisplay(r.GetGraphCell());
                ViewExtensions.MarkNeedsDisplay(r.GetIdColumn());
            }
        }

        private void SelectionIsChanging()
        {

        }

        private void SelectionChanged()
        {
            SelectionIsChanging();

            if (RowSelectionChanged != null)
                RowSelectionChanged(GetSelectedRows());
        }

        /// <summary>
        /// Maps each data-row view to whether its row is selected; the round-trip row is never
        /// included.
        /// </summary>
        public Dictionary<GridRowView, bool> GetRowSelectionDict()
        {
            Dictionary<GridRowView, bool> selectionDict = new Dictionary<GridRowView, bool>();

            for (int i = 0; i < _rows.Count; ++i)
                selectionDict[_rows[i]] = this.IsRowSelected(i);

            return selectionDict;
        }

        /// <summary>
        /// ShouldSelectRow refuses the round-trip row, so every selected index falls inside _rows.
        /// Rows without data are left out.
        /// </summary>
        public ReadOnlyCollection<Events.RouteHostEntry> GetSelectedRows()
        {
            List<Events.RouteHostEntry> rows = new List<Events.RouteHostEntry>();

            foreach (nuint rowIndex in SelectedRows)
            {
                Events.RouteHostEntry s = _rows[(int)rowIndex].GetRowData();

                if (s != null)
                    rows.Add(s);
            }

            return rows.AsReadOnly();
        }

        /// <summary>
        /// Like GetSelectedRows, but also drops entries whose host reports IsEmpty.
        /// </summary>
        public ReadOnlyCollection<Events.RouteHostEntry> GetSelectedRowsNonEmpty()
        {
            List<Events.RouteHostEntry> rows = new List<Events.RouteHostEntry>();

            foreach (nuint rowIndex in SelectedRows)
            {
                Events.RouteHostEntry s = _rows[(int)rowIndex].GetRowData();

                if (s != null && !s.Host.IsEmpty())
                    rows.Add(s);
            }

            return rows.AsReadOnly();
        }

        /// <summary>
        /// Returns the selected row views themselves, still skipping those without data.
        /// </summary>
        public ReadOnlyCollection<GridRowView> GetSelectedTableRows()
        {
            List<GridRowView> rows = new List<GridRowView>();

            foreach (nuint rowIndex in this.SelectedRows)
            {
                GridRowView s = _rows[(int)rowIndex];

                if (s.GetRowData() != null)
                    rows.Add(s);
            }

            return rows.AsReadOnly();
        }

        /// <summary>
        /// Keeps null entries for rows without data, so position i matches table row i.
        /// </summary>
        public ReadOnlyCollection<Events.RouteHostEntry> GetTraceGraphRows()
        {
            return _rows.Select(s => s.GetRowData()).ToList().AsReadOnly(); ;
        }

        public ReadOnlyCollection<Events.RouteHostEntry> GetTraceGraphRowsNonEmpty()
        {
            return _rows.Select(s => s.GetRowData()).Where(s => s != null && !s.Host.IsEmpty()).ToList().AsReadOnly(); ;
        }

        /// <summary>
        /// Only data rows can be selected; index _rows.Count is the round-trip row.
        /// </summary>
        private bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return (row < _rows.Count);
        }

        private nint GetRowCount(NSTableView tableView)
        {
            // With no data rows the round-trip row is not shown by itself either.
            if (_rows.Count == 0)
                return 0;

            // pesky padding for our round trip row.
            return _rows.Count + 1;
        }

        /// <summary>
        /// Make sure that the latency background is redrawn when
        /// the user is dragging column resizers.
        /// </summary>
        public override void Layout()
        {
            // Copies each column's live width into its definition, so the definitions track drag
            // resizing. needRedraw becomes true whenever any definition is a ColumnDefExtended
            // with RedrawOnResize, whether or not its width changed. Every row with data is then
            // refreshed.
            try
            {
                bool needRedraw = false;
                foreach (var keyValue in _columnDefMap)
                {
                    keyValue.Value.Width = (float)keyValue.Key.Width;

                    if (!needRedraw)
                    {
                        if ((keyValue.Value as ColumnDefExtended)?.RedrawOnResize ?? false)
                            needRedraw = true;
                    }
                }
                if (needRedraw)
                {
                    foreach(var r in _rows)
                    {
                        if (r.GetRowData() != null)
                            r.UpdateRow(r.GetRowData());
                    }
                }

                base.Layout();
            }
            // Grrr. this crashes sometimes and we can't for the
            // life of us figure out why. Just eat the exception.
            catch (Exception e)
            {
                // The exception is reported but not rethrown, so a failing layout pass does not
                // reach AppKit.
                ExceptionReporter.ReportExceptionAsync(e);
            }
        }

        /// <summary>
        /// Data rows supply their own height, the round-trip row its own, and any other index gets
        /// 1.
        /// </summary>
        private nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            int r = (int)row;

            if (r < Rows.Count)
                return (nfloat)Rows[r].GetRowHeight();
            else if (r == Rows.Count)
                return (nfloat)((GridRowView)_roundTripRow).GetRowHeight();
            else return 1;
        }

        /// <summary>
        /// In summary grids, each new row routes IP link clicks to IPCell_LinkClicked.
        /// </summary>
        private GridRowView CreateNewTableRow()
        {
            GridRowView r = new GridRowView(_gridType, _displaySettings, _colDefs, ColumnReMap, row => _rows.IndexOf(row));
            if (_gridType == GridType.Summary)
                r.AddRowChangedHandler(IPCell_LinkClicked);

           return r;
        }

        /// <summary>
        /// Selects the clicked row as the only selection when it is still in _rows, then asks for
        /// that row's target window.
        /// </summary>
        private void IPCell_LinkClicked(GridRowView row)
        {
            int rowIndex = _rows.IndexOf(row);
            if (rowIndex >= 0)
                this.SelectRow(rowIndex, false);

            if (OpenTargetWindowRequest != null)
                OpenTargetWindowRequest(row.GetRowData());
        }

        /// <summary>
        /// Trims rows from the end or appends fresh empty ones until the count matches, and reports
        /// whether anything changed. Example: going from 3 to 5 appends two new rows, and going
        /// from 5 to 3 drops the last two.
        /// </summary>
        private bool SetRowCount(int rowCount)
        {
            if (rowCount == _rows.Count)
                return false;

            while (rowCount < _rows.Count)
                _rows.RemoveAt(_rows.Count - 1);

            while (rowCount > _rows.Count)
            {
                GridRowView r = CreateNewTableRow();
                _rows.Add(r);
            }

            return true;
        }

        /// <summary>
        /// Turns a current display column position into the definition index fixed at setup, so row
        /// views can find the right cell after columns are moved.
        /// </summary>
        private int ColumnReMap(int columnIndex)
        {
            NSTableColumn column = base.TableColumns()[columnIndex];
            int origIndex = _columnOriginalIndexes[column];
    
            return origIndex;
        }

        /// <summary>
        /// Keys of updatedRows are row indexes into _rows and must be below totalRowCount after
        /// resizing. A reload happens only when the row count changed or the round-trip row's state
        /// differs from showRoundTripRow, which keeps unchanged updates cheap.
        /// </summary>
        public void UpdateRows(int totalRowCount, Dictionary<int, Events.RouteHostEntry> updatedRows, float maxRouteLatency)
        {
            bool reloadRows = SetRowCount(totalRowCount);

            foreach (KeyValuePair<int, Events.RouteHostEntry> updatedRow in updatedRows)
                _rows[updatedRow.Key].UpdateRow(updatedRow.Value);

            // the round trip row is shown when the last row belongs to the target host.
            bool showRoundTripRow = totalRowCount != 0 && this.GetTargetHost() == _rows[_rows.Count - 1]?.GetRowData()?.Host;

            if (_roundTripRow.GetRowHeight() != showRoundTripRow)
            {
                _roundTripRow.ShowsTopRule(showRoundTripRow);
                reloadRows = true;
            }

            // the round trip row needs its data populated if it's visible, even if nothing in the
            // grid changed.
            if (_roundTripRow.GetRowHeight())
            {
                // When the round-trip row is shown, it mirrors the last data row, which is the
                // target host.
                GridRowView targetHostRow = _rows[_rows.Count - 1];
                _roundTripRow.UpdateRow(targetHostRow.GetRowData());
            }
            else
                _roundTripRow.UpdateRow(null);

            // The header caption is refreshed on every update, whether or not rows were reloaded.
            UpdateMaxLatency(maxRouteLatency);

            if (reloadRows)
            {
                this.ReloadData();
                if (RowCountChanged != null)
                    RowCountChanged();
            }
        }

        /// <summary>
        /// Returns the last row only when its host ID equals the target host's; it returns null
        /// when there are no rows or the last row is another host.
        /// </summary>
        public GridRowView GetTargetHostRow()
        {
            if (_rows.Count > 0)
            {
                GridRowView r = _rows[_rows.Count - 1];

                if (r.GetRowData()?.Host?.HostID == GetTargetHost().HostID)
                    return r;
            }

            return null;
        }
        public ColumnGridView GetRoundTripRow()
        {
            return _roundTripRow;
        }

        /// <summary>
        /// A configured scale wins over the measured value. Example: with ScaleSampleTimesMS at
        /// 200, the caption reads "200" whatever the latency is.
        /// </summary>
        public void UpdateMaxLatency(float maxRouteLatency)
        {
            _lastMaxRouteLatency = maxRouteLatency;
            LatencyCellHeader.SetCaption((_displaySettings.ScaleSampleTimesMS > 0 ? _displaySettings.ScaleSampleTimesMS : Math.Round(maxRouteLatency)).ToString());
        }

        /// <summary>
        /// A row matches on both host ID and collector ID. An existing match is returned as it is,
        /// without updating its data or reloading.
        /// </summary>
        public GridRowView AddRow(Events.RouteHostEntry row, float maxRouteLatency)
        {
            GridRowView existingRow = _rows.FirstOrDefault(r => r.GetRowData().Host.HostID == row.Host.HostID && r.GetRowData().Collector.CollectorID == row.Collector.CollectorID);

            if(existingRow != null)
            {
                return existingRow;
            }
            else
            {
                GridRowView newRow = CreateNewTableRow();
                newRow.UpdateRow(row);
                _rows.Add(newRow);

                this.ReloadData();

                return newRow;
            }
        }

        /// <summary>
        /// Removes only the first row whose collector ID and host ID both match, then reloads. It
        /// throws when no row matches, with a message built from the string table and the host
        /// name.
        /// </summary>
        public void RemoveRow(Events.RouteHostEntry row)
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                if (_rows[i].GetRowData().Collector.CollectorID == row.Collector.CollectorID && _rows[i].GetRowData().Host.HostID == row.Host.HostID)
                {
                    _rows.RemoveAt(i);
                    this.ReloadData();
                    return;
                }
            }

            throw new Exception(StringTable.HostNameNotFoundList() + row.HostName);
        }

        /// <summary>
        /// A right-click below the rows (row -1) or on the round-trip row gives the column menu.
        /// SingleTarget grids always select the clicked row, while summary grids select it only if
        /// it is not already selected, so an existing multi-selection survives.
        /// </summary>
        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            CGPoint cp = ConvertPointFromView(theEvent.LocationInWindow, null);
            nint row = GetRow(cp);

            if (row < 0 || row == _rows.Count)
                return CustomizeColumnsMenu;

            if (this._gridType == GridType.SingleTarget)
                this.SelectRow(row, false);
            else if (this._gridType == GridType.Summary && !this.IsRowSelected(row))
                this.SelectRow(row, false);

            return GetRowMenu((int)row);
        }

        private GridRowView SelectedRowItem
        {
            get
            {
                // SelectedRow is -1 when nothing is selected, and null is returned in that case.
                if (SelectedRow >= 0)
                    return _rows[(int)SelectedRow];

                return null;
            }
        }

        /// <summary>
        /// Every row gets the same menu from the object set by SetRowContextMenu; MenuForEvent has
        /// already made the clicked row part of the selection.
        /// </summary>
        private NSMenu GetRowMenu(int rowIndex)
        {
            GridRowView row = _rows[rowIndex];
            return _tableRowMenu.GetMenuBar();
        }

        public delegate void RowDoubleClickedDelegate(Events.RouteHostEntry row);

        public delegate void RowSelectionChangedDelegate(IEnumerable<Events.RouteHostEntry> selectedRows);

        public delegate void SortRequestDelegate(ColumnDef colDef, bool ascending);

        public delegate void RowCountChangedDelegate();

        public delegate bool IsTimegraphShownDelegate(IHost Host);

        public delegate bool IsTargetHostDelegate(IHost host);

        private bool IsTimegraphShown(IHost host)
        {
            // True when any tracked entry in the registry has the same host ID as host.
            return _tgvmCollection.GetAll().FirstOrDefault(h => h.GetHost2().HostID == host.HostID) != null;
        }

        /// <summary>
        /// The agent column is found by the localized agent caption, case-insensitively. Both the
        /// column and its toggle menu item are hidden whenever HandleDefaultConfig returns false.
        /// </summary>
        public void UpdateAgentColumn()
        {
            NSTableColumn column  = TableColumns().FirstOrDefault(t => string.Equals(t.Identifier, StringTable.Agent(), StringComparison.InvariantCultureIgnoreCase));
            ColumnToggleMenuItem colToggleMenuItem = GetColumnToggleMenuItems().FirstOrDefault((x) => x.TableColumn == column);

            if (column != null)
            {
                column.Hidden = !AppDelegate.Instance().HandleDefaultConfig();
            }

            if (colToggleMenuItem != null)
            {
                colToggleMenuItem.Hidden = !AppDelegate.Instance().HandleDefaultConfig();
            }
        }

        /// <summary>
        /// Ties a header-menu item to its column and definition, so SyncMenuItemsToColumnStates and
        /// UpdateAgentColumn can find the item for a given column.
        /// </summary>
        private class ColumnToggleMenuItem : NSMenuItem
        {
            private ColumnDef _colDef;
            private NSTableColumn _col;

            public ColumnDef ColumnDef
            {
                get { return _colDef; }
                set { _colDef = value; }
            }

            public NSTableColumn TableColumn
            {
                get { return _col; }
                set { _col = value; }
            }
        }
    }
}
