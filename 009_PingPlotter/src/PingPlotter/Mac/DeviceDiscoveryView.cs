/*
 * Builds the Local Devices panel: protocol switches and a start/stop button across the top, action
 * buttons along the bottom, and between them a sortable table of devices found by the
 * NetworkScanner held in ViewModel. Scanner results arrive through ViewModel_CollectionChanged,
 * which hops to the main thread and either updates an existing row holder or appends a new one to
 * _rowViewHolders. The table keeps no data of its own: DeviceTableSource calls back into
 * GetRowCount and GetRowView, and both go through GetRowFromTableIndex, where the optional
 * _rowSortMap turns a displayed position into an index in _rowViewHolders. Sorting, reloading and
 * restoring the selection all share that map, so it has to be correct before each table reload.
 * Selected rows can be opened as trace targets, added to one shared summary window, or exported as
 * CSV.
 */
namespace PingPlotter.Mac
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using a;
	using A;
	using b;
	using e;
	using AlertLog.Views;
	using App.Platform;
	using AppKit;
	using AppShell;
	using Controls;
	using ViewExtensions = Controls.ViewExtensions;
	using CoreGraphics;
	using Foundation;
	using Menus;
	using Ui;
	using Seldevel.Model;
	using Seldevel.NetworkDiscovery;
	using DeviceDiscovery;

    /// <summary>
    /// The main view of the Local Devices panel
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public partial class DeviceDiscoveryView : NSView
    {
        /// <summary>
        /// Margin between controls and the view edges; half of it separates the label from the
        /// switches, and two of it (22) are taken off the scroll view's width and height.
        /// </summary>
        private const float PADDING = 11f;
        private const float TOP_CONTROLS_HEIGHT = 135f;
        /// <summary>
        /// Height passed to FitButtonWidth for every fitted button, and used as the fixed height of
        /// the run button.
        /// </summary>
        private const float BUTTON_HEIGHT = 28f;

        /// <summary>
        /// Initializes a new instance of the <see cref="PingPlotter.Mac.DeviceDiscoveryView"/> class.
        /// </summary>
        public DeviceDiscoveryView()
        {
            // Both dictionaries map between table columns and column types in opposite directions;
            // each type gets exactly one column, so the enum's member count is their final size.
            _rowViewHolders = new List<DeviceDiscoveryRowViewHolder>(8);
            _colEnumDict = new Dictionary<NSTableColumn, DeviceInfoColumnType>(Enum.GetValues(typeof(DeviceInfoColumnType)).Length);
            _enumColEDict = new Dictionary<DeviceInfoColumnType, NSTableColumn>(Enum.GetValues(typeof(DeviceInfoColumnType)).Length);

            // Initialize ViewModel
            ViewModel = NetworkScanner.Create<PacketPinger, ArpTable, ReverseDnsResolver>();
            // Scanner errors may be raised on any thread, and AppKit UI may only be touched on the
            // main thread, so the dialog is shown directly or through BeginInvokeOnMainThread.
            ViewModel.AddErrorHandler((ex) =>
            {
                if (NSThread.IsMain)
                    ExceptionReporter.Current.ShowException(ex, false, Window, null, null);
                else
                {
                    BeginInvokeOnMainThread(() => ExceptionReporter.Current.ShowException(ex, false, Window, null, null));
                }
            });
            // Turning a protocol on or off shows or hides the columns that depend on it, through
            // UpdateColumnDisplays.
            ViewModel.AddProtocolChangedHandler(ViewModel_ProtocolEnabledToggled);
            ViewModel.ProbeSet.LoadVendorDatabase();

            // Initialize _tableView
            _tableView = new NSTableView();
            _tableView.AllowsEmptySelection = true;
            _tableView.GridStyleMask = NSTableViewGridStyle.SolidVerticalLine;
            _tableView.UsesAlternatingRowBackgroundColors = true;
            _tableView.AllowsMultipleSelection = true;
            _tableView.DoubleClick += TableView_DoubleClick;

            // Create a column for every column type, titled by its [Display] attribute
            foreach (DeviceInfoColumnType col in Enum.GetValues(typeof(DeviceInfoColumnType)))
            {
                // The column identifier is the enum member's name, and its header title comes from
                // that member's Display attribute.
                var nsColumn = new NSTableColumn(col.ToString());
                // Every column type must carry a Display attribute; without one, displayAttrib is
                // null and the constructor throws on the next line.
                var displayAttrib = ((System.Reflection.TypeInfo)(col.GetType())).GetField(col.ToString()).GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
                var description = displayAttrib.Name;
                // The sort key is the enum's integer value in invariant culture, so
                // UpdateRowSortMap can turn it back into the column type with Convert.ToInt32; a
                // member with value 3 gets key "3".
                var sortRappresentation = ((int)col).ToString(CultureInfo.InvariantCulture);

                // Giving the column a sort prototype makes its header clickable for sorting,
                // starting in ascending order.
                nsColumn.SortDescriptorPrototype = new NSSortDescriptor(sortRappresentation, ascending: true);
                nsColumn.Title = description;
                _colEnumDict[nsColumn] = col;
                _enumColEDict[col] = nsColumn;
                _tableView.AddColumn(nsColumn);
            }

            // Only these five columns get explicit widths; the other columns keep the default
            // NSTableColumn width.
            _enumColEDict[DeviceInfoColumnType.IP].Width = 115;
            _enumColEDict[DeviceInfoColumnType.Hostname].Width = 135;
            _enumColEDict[DeviceInfoColumnType.Descriptions].Width = 135;
            _enumColEDict[DeviceInfoColumnType.MacVender].Width = 135;
            _enumColEDict[DeviceInfoColumnType.PingLatency].Width = 50;

            // The source receives delegates instead of data, so the row count and the cells always
            // reflect _rowViewHolders and _rowSortMap at the moment of the call.
            _tableView.Source = _deviceTableSource = new DeviceTableSource(
                GetRowView, GetRowCount);

            // Clicking a header changes the table's sort descriptors, and this handler rebuilds
            // the sort map and reloads.
            _deviceTableSource.SortDescriptorsChangedEvent += DeviceTableSource_SortDescriptorsChangedEvent;

            _scrollView = new NSScrollView();
            _scrollView.DocumentView = _tableView;
            _scrollView.HasVerticalScroller = true;
            AddSubview(_scrollView);

            // Init Discovery Methods buttons
            _selectMethodsLabel = new NSTextField
            {
                StringValue = StringConstants.LABEL_DISCOVERY_METHODS,
                Selectable = false,
                Editable = false,
                DrawsBackground = false,
                Bordered = false
            };
            _selectMethodsLabel.TextColor = NSColor.Text;
            // The label is drawn 10% larger than its default font; a 13 pt default becomes 14.3
            // pt.
            _selectMethodsLabel.Font = NSFont.FromFontName(_selectMethodsLabel.Font.FontName, _selectMethodsLabel.Font.PointSize * 1.1f);
            // Sizing the label here gives it valid Bounds, which ResizeSubviewsWithOldSize reads
            // to place it and to stack the switches below it.
            _selectMethodsLabel.SizeToFit();
            AddSubview(_selectMethodsLabel);

            _methodBtnSubnetPing = new NSButton();
            _methodBtnSubnetPing.Title = ViewModel.SubnetScan.Name;
            _methodBtnSubnetPing.SetButtonType(NSButtonType.Switch);
            // Each switch starts from its protocol's IsEnabled, and its Activated handler writes
            // the new state back to that protocol.
            _methodBtnSubnetPing.State = ViewModel.SubnetScan.IsEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewExtensions.FitButtonWidth(_methodBtnSubnetPing, BUTTON_HEIGHT);
            _methodBtnSubnetPing.Activated += (s, e) => { ViewModel.SubnetScan.IsEnabled = _methodBtnSubnetPing.State == NSCellStateValue.On; };
            AddSubview(_methodBtnSubnetPing);

            _methodBtnZeroconf = new NSButton();
            _methodBtnZeroconf.Title = ViewModel.Mdns.Name;
            _methodBtnZeroconf.SetButtonType(NSButtonType.Switch);
            _methodBtnZeroconf.State = ViewModel.Mdns.IsEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewExtensions.FitButtonWidth(_methodBtnZeroconf, BUTTON_HEIGHT);
            _methodBtnZeroconf.Activated += (s, e) => { ViewModel.Mdns.IsEnabled = _methodBtnZeroconf.State == NSCellStateValue.On; };
            AddSubview(_methodBtnZeroconf);

            _methodBtnSsdp = new NSButton();
            _methodBtnSsdp.Title = ViewModel.Ssdp.Name;
            _methodBtnSsdp.SetButtonType(NSButtonType.Switch);
            _methodBtnSsdp.State = ViewModel.Ssdp.IsEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewExtensions.FitButtonWidth(_methodBtnSsdp, BUTTON_HEIGHT);
            _methodBtnSsdp.Activated += (s, e) => { ViewModel.Ssdp.IsEnabled = _methodBtnSsdp.State == NSCellStateValue.On; };
            AddSubview(_methodBtnSsdp);

            _methodBtnArp = new NSButton();
            _methodBtnArp.Title = ViewModel.Arp.Name;
            _methodBtnArp.SetButtonType(NSButtonType.Switch);
            _methodBtnArp.State = ViewModel.Arp.IsEnabled ? NSCellStateValue.On : NSCellStateValue.Off;
            ViewExtensions.FitButtonWidth(_methodBtnArp, BUTTON_HEIGHT);
            _methodBtnArp.Activated += (s, e) => { ViewModel.Arp.IsEnabled = _methodBtnArp.State == NSCellStateValue.On; };
            AddSubview(_methodBtnArp);

            // Grouped so ViewModel_RunningToggled can disable every protocol switch at once while
            // a scan runs.
            _methodBtns = new[] { _methodBtnSubnetPing, _methodBtnZeroconf, _methodBtnSsdp, _methodBtnArp };

            _toggleRunBtn = new NSButton() { BezelStyle = NSBezelStyle.Rounded };
            _toggleRunBtn.Title = StringConstants.BTN_START_SCAN;
            // The run button gets a fixed 150-point width rather than a fitted one, so its size
            // does not change when its title switches between start, stop and restart.
            _toggleRunBtn.SetFrameSize(new CGSize(150, BUTTON_HEIGHT));
            _toggleRunBtn.Activated += ToggleRunBtn_Activated;
            AddSubview(_toggleRunBtn);

            _exportToCSVBtn = new NSButton() { BezelStyle = NSBezelStyle.Rounded };
            _exportToCSVBtn.Title = StringConstants.BTN_EXPORT_CSV;
            ViewExtensions.FitButtonWidth(_exportToCSVBtn, BUTTON_HEIGHT);
            _exportToCSVBtn.Activated += ExportToCSVBtn_Activated;
            AddSubview(_exportToCSVBtn);

            // Init add selected to summary btn
            _addSelectedToSummaryBtn = new NSButton() { BezelStyle = NSBezelStyle.Rounded };
            _addSelectedToSummaryBtn.Title = StringConstants.BTN_ADD_SELECTED_SUMMARY;
            ViewExtensions.FitButtonWidth(_addSelectedToSummaryBtn, BUTTON_HEIGHT);
            _addSelectedToSummaryBtn.Activated += AddSelectedToSummaryBtn_Activated;

            // Init add all to summary btn
            _addAllToSummaryBtn = new NSButton() { BezelStyle = NSBezelStyle.Rounded };
            _addAllToSummaryBtn.Title = StringConstants.BTN_ADD_ALL_SUMMARY;
            ViewExtensions.FitButtonWidth(_addAllToSummaryBtn, BUTTON_HEIGHT);
            _addAllToSummaryBtn.Activated += AddAllToSummaryBtn_Activated;

            var licenseManager = AppDelegate.CurrentLicense();
            // Both summary buttons are always created and laid out, but they are only added to the
            // view in Pro mode; their frames still place the export button and limit the scroll
            // view's height.
            if (licenseManager.IsProMode())
            {
                AddSubview(_addSelectedToSummaryBtn);
                AddSubview(_addAllToSummaryBtn);
            }

            // Init open target btn
            _openTargetBtn = new NSButton() { BezelStyle = NSBezelStyle.Rounded };
            _openTargetBtn.Title = StringConstants.BTN_OPEN_TARGET;
            ViewExtensions.FitButtonWidth(_openTargetBtn, BUTTON_HEIGHT);
            _openTargetBtn.Activated += OpenTargetBtn_Activated;
            AddSubview(_openTargetBtn);

            // Setup bindings
            ViewModel.AddStateChangedHandler(ViewModel_RunningToggled);
            ViewModel.AddResultHandler(new PacketRecordHandler(ViewModel_CollectionChanged));
            ViewModel.Start();
        }

        /// <summary>
        /// Flipped coordinates make y grow downward, which the layout relies on when it stacks
        /// controls from the top using Frame.Bottom.
        /// </summary>
        public override bool IsFlipped
        {
            get { return true; }
        }

        public NetworkScanner ViewModel { get; private set; }

        #region Private fields
        private NSTextField _selectMethodsLabel;
        private NSButton[] _methodBtns;
        private NSButton _methodBtnSubnetPing;
        private NSButton _methodBtnZeroconf;
        private NSButton _methodBtnSsdp;
        private NSButton _methodBtnArp;
        private SentinelComboBox _agentComboBox;
        private NSButton _toggleRunBtn;
        private NSButton _addSelectedToSummaryBtn;
        private NSButton _addAllToSummaryBtn;
        private NSButton _openTargetBtn;
        private NSButton _exportToCSVBtn;
        private NSTableView _tableView;
        private NSScrollView _scrollView;
        private DeviceTableSource _deviceTableSource;
        /// <summary>
        /// Row holders in the order they arrived; ViewModel_CollectionChanged uses the scanner's
        /// args.Index as a position in this list.
        /// </summary>
        private List<DeviceDiscoveryRowViewHolder> _rowViewHolders;
        /// <summary>
        /// Maps a displayed row to an index in _rowViewHolders; null means the table shows the list
        /// unsorted, in arrival order.
        /// </summary>
        private Dictionary<int, int> _rowSortMap;
        private Dictionary<NSTableColumn, DeviceInfoColumnType> _colEnumDict;
        private Dictionary<DeviceInfoColumnType, NSTableColumn> _enumColEDict;
        /// <summary>
        /// The cached summary window; GetSummary creates it on first use and clears it when that
        /// window is released.
        /// </summary>
        private SummaryWindowController _summary;
        #endregion

        #region Private/public methods
        /// <summary>
        /// The selection is read before the map is rebuilt, because GetSelectedRows translates
        /// indices through the old map; the same holders are then selected again at their new
        /// positions.
        /// </summary>
        private void DeviceTableSource_SortDescriptorsChangedEvent()
        {
            var selectedRows = GetSelectedRows();
            UpdateRowSortMap();
            ReloadTableDataPreservingSelection(selectedRows);
        }

        /// <summary>
        /// Chains OrderBy for the first sort descriptor and ThenBy for each later one; sorting by
        /// Hostname ascending and then IP descending orders by hostname and breaks ties by IP. Each
        /// sorted position is then mapped back to the holder's index in the unsorted list.
        /// </summary>
        private void UpdateRowSortMap()
        {
            var sortDescriptors = _tableView.SortDescriptors;

            // With no sort descriptors the map is dropped, so table indices equal list indices.
            if (sortDescriptors.Length == 0)
            {
                _rowSortMap = null;
                return;
            }

            // Each descriptor's key is parsed back into its column type, paired with its
            // direction.
            var structSortDescriptors = sortDescriptors.Select(s => new Tuple<DeviceInfoColumnType, bool>(
                (DeviceInfoColumnType)Convert.ToInt32(s.Key, CultureInfo.InvariantCulture),
                s.Ascending));
            
            IOrderedEnumerable<DeviceDiscoveryRowViewHolder> sortedRowsVals = null;
            foreach (var sortDesc in structSortDescriptors)
            {
                // Each selector captures its own descriptor, because the foreach variable is fresh
                // on every pass; this matters because the ordering only runs later, at ToArray.
                Func<DeviceDiscoveryRowViewHolder, IComparable> selector = r => r.Device.GetColumnValue(sortDesc.Item1);
                if (sortedRowsVals == null)
                    if (sortDesc.Item2)
                        sortedRowsVals = _rowViewHolders.OrderBy(selector);
                    else
                        sortedRowsVals = _rowViewHolders.OrderByDescending(selector);
                else
                    if (sortDesc.Item2)
                    sortedRowsVals = sortedRowsVals.ThenBy(selector);
                else
                    sortedRowsVals = sortedRowsVals.ThenByDescending(selector);
            }
            var sortedArr = sortedRowsVals.ToArray();
            _rowSortMap = new Dictionary<int, int>();
            for (var i = 0; i < sortedArr.Length; i++)
            {
                // IndexOf looks up where the sorted holder sits in the unsorted list, so building
                // the map costs a linear search for every row.
                var index = _rowViewHolders.IndexOf(sortedArr[i]);
                _rowSortMap[i] = index;
            }
        }

        private DeviceDiscoveryRowViewHolder GetRowFromTableIndex(int tableIndex)
        {
            // With no map, the table index is the list index; otherwise it must exist as a key in
            // the map.
            var rowsIdx = _rowSortMap == null ? tableIndex : _rowSortMap[tableIndex];
            return _rowViewHolders[rowsIdx];
        }

        private void ViewModel_ProtocolEnabledToggled(DiscoveryProtocol protoocol)
        {
            UpdateColumnDisplays();
        }

        /// <summary>
        /// Updates displays to respect toggled discovery protocols
        /// </summary>
        private void UpdateColumnDisplays()
        {
            // Latency needs subnet scan, Hostname needs mDNS, Descriptions needs SSDP, and the MAC
            // column stays visible if either SSDP or mDNS is enabled; the ARP setting does not
            // affect any column.
            var col = _enumColEDict[DeviceInfoColumnType.PingLatency];
            col.Hidden = !ViewModel.SubnetScan.IsEnabled;

            col = _enumColEDict[DeviceInfoColumnType.Hostname];
            col.Hidden = !ViewModel.Mdns.IsEnabled;

            col = _enumColEDict[DeviceInfoColumnType.Descriptions];
            col.Hidden = !ViewModel.Ssdp.IsEnabled;

            col = _enumColEDict[DeviceInfoColumnType.MacAddr];
            col.Hidden = !ViewModel.Ssdp.IsEnabled && !ViewModel.Mdns.IsEnabled;
        }

        private void TableView_DoubleClick(object sender, EventArgs e)
        {
            // ClickedRow is negative when the double-click lands on the header or on empty space
            // below the rows, and then nothing is opened.
            var row = _tableView.ClickedRow;

            if (row >= 0)
                OpenTargetsForRows(GetRowFromTableIndex((int)row));
        }

        /// <summary>
        /// Because this method is async void, exceptions are caught here and shown in a dialog, as
        /// nothing awaits it. IPs already in the summary are skipped, the rest are added one at a
        /// time, and the window is brought to the front at the end.
        /// </summary>
        private async void AddToSummary(IEnumerable<DeviceDiscoveryRowViewHolder> rows)
        {
            try
            {
                var summary = await GetSummary();
                foreach (var row in rows)
                {
                    if (summary.ViewModel.GetTargets().Any(s => s.IPAddress.Equals(row.Device.IPAddress)))
                        continue;
                    await summary.AddRowAsync(row.Device.IPAddress);
                }
                summary.Window.MakeKeyAndOrderFront(AppDelegate.Instance());
            }
            catch (Exception ex)
            {
                ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        private void AddToSummary(params DeviceDiscoveryRowViewHolder[] rows)
        {
            // The cast selects the IEnumerable overload; without it, the params overload would
            // call itself.
            AddToSummary((IEnumerable<DeviceDiscoveryRowViewHolder>)rows);
        }

        /// <summary>
        /// Gets the Summary window
        /// </summary>
        /// <returns>The summary.</returns>
        private async Task<SummaryWindowController> GetSummary()
        {
            // The summary is created lazily; the Released callback clears the cache only if it
            // still holds that same window, so a newer summary is never dropped.
            if (_summary == null)
            {
                _summary = await AppDelegate.CreateSummaryAsync(null, StringConstants.NEW_SUMMARY_NAME);
                ((TraceWindowController2)_summary).Released((sum) =>
                {
                    if (_summary == sum)
                        _summary = null;
                });
            }
            return _summary;
        }

        #endregion

        #region Event handling
        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            // The window location is converted into table coordinates to find the row under the
            // cursor.
            var row = _tableView.GetRow(_tableView.ConvertPointFromView(theEvent.LocationInWindow, null));
            if (row >= 0)
            {
                // A right-click replaces the selection with the clicked row, so the menu clearly
                // applies to that row.
                _tableView.SelectRow(row, false);
                var menu = new NSMenu();
                var rowViewHolder = GetRowFromTableIndex((int)row);
                // Each menu action captures the holder, so it copies values from the row that was
                // right-clicked.
                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_IP,
                    (s, e) => PasteboardHelper.CopyToClipboard(rowViewHolder.Device.IPAddressText)));
                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_MAC,
                    (s, e) => PasteboardHelper.CopyToClipboard(rowViewHolder.Device.MacAddressText)));
                menu.AddItem(new NSMenuItem(StringConstants.MENU_ITEM_COPY_HOSTNAME,
                              (s, e) => PasteboardHelper.CopyToClipboard(rowViewHolder.Device.Hostname)));
                return menu;
            }

            // Returning null shows no context menu outside the rows.
            return null;
        }

        /// <summary>
        /// ReloadData followed by ClearSelection loses the selection, so each previously selected
        /// holder is found again and reselected at its current displayed index.
        /// </summary>
        private void ReloadTableDataPreservingSelection(DeviceDiscoveryRowViewHolder[] selectedRows = null)
        {
            // May be called from scanner callbacks, so the call is sent to the main thread before
            // the table is touched.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => ReloadTableDataPreservingSelection(selectedRows));
                return;
            }

            // Passing null means the current selection is captured here, before the reload.
            selectedRows = selectedRows ?? GetSelectedRows();
            _tableView.ReloadData();
            ViewExtensions.ClearSelection(_tableView);

            foreach (var row in selectedRows)
            {
                var rowIndex = _rowViewHolders.IndexOf(row);
                if (rowIndex > -1)
                {
                    if (_rowSortMap != null)
                    {
                        // With a sort map, the displayed index is the key whose value is the
                        // holder's list index.
                        rowIndex =
                            _rowSortMap.FirstOrDefault(r => r.Value == rowIndex).Key;
                    }
                    // Extending the selection adds each restored row instead of replacing the ones
                    // already restored.
                    _tableView.SelectRow(rowIndex, true);
                }
            }
        }

        private void ViewModel_CollectionChanged(ScanResultArgs args)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => ViewModel_CollectionChanged(args));
                return;
            }

            // A Primary key updates the device already held at args.Index; any other key adds a
            // new device as a new row.
            if (args.Key == PairSlot.Primary)
            {
                var vh = _rowViewHolders[args.Index];
                if (vh != null)
                {
                    // An update changes the holder in place and does not reload the table.
                    _rowViewHolders[args.Index].UpdateDevice(args.Device);
                }
            }
            else
            {
                var row = new DeviceDiscoveryRowViewHolder();
                row.UpdateDevice(args.Device);
                _rowViewHolders.Add(row);
                // A new row gets an identity entry in an existing sort map, so it appears at its
                // arrival position; the full order is only rebuilt on a sort change or a restart.
                if (_rowSortMap != null)
                    _rowSortMap[args.Index] = args.Index;
                ReloadTableDataPreservingSelection();
            }
        }

        private int GetRowCount()
        {
            return _rowViewHolders.Count;
        }

        /// <summary>
        /// A column's enum integer value indexes the holder's Cells, so Cells must follow the
        /// enum's order.
        /// </summary>
        private NSView GetRowView(NSTableColumn col, int row)
        {
            int colIdx = (int)_colEnumDict[col];

            return GetRowFromTableIndex(row).Cells[colIdx];
        }

        private void ViewModel_RunningToggled()
        {
            // The title reads Stop while the scan runs and Restart once it has stopped.
            if (ViewModel.IsRunning)
            {
                _toggleRunBtn.Title = StringConstants.BTN_STOP_SCAN;
            }
            else
            {
                _toggleRunBtn.Title = StringConstants.BTN_RESTART_SCAN;
            }

            foreach (var b in _methodBtns)
            {
                // Protocol switches are locked while scanning, so the set of protocols cannot
                // change during a run.
                b.Enabled = !ViewModel.IsRunning;
            }
            // Re-enables the run button, which ToggleRunBtn_Activated disabled until the scanner
            // reported a new state.
            _toggleRunBtn.Enabled = true;
        }

        private DeviceDiscoveryRowViewHolder[] GetSelectedRows()
        {
            // Each selected table index is translated through the sort map into its row holder.
            return _tableView.SelectedRows.ToArray().Select((r) => GetRowFromTableIndex((int)r)).ToArray();
        }

        private void OpenTargetBtn_Activated(object sender, EventArgs e)
        {
            var rows = GetSelectedRows();
            if (!rows.Any())
            {
                AlertDialog.ShowMessage(StringConstants.ALERT_SELECT_ITEM_TO_TRACE);
                return;
            }
            OpenTargetsForRows(rows);
        }

        /// <summary>
        /// A target that already has an open trace window for the same IP is brought to the front
        /// instead of being opened again. Otherwise a new trace window opens, through the chosen
        /// agent when the default-config check passes and the combo box index is above 0, and
        /// locally in every other case.
        /// </summary>
        private void OpenTargetsForRows(params DeviceDiscoveryRowViewHolder[] rows)
        {
            foreach (var row in rows)
            {
                var existing = AppDelegate.OpenTraceWindows()
                    .FirstOrDefault(t => row.Device.IPAddress.Equals(t.ViewModel?.GetGeneralSettings()?.IPAddress));
                if (existing != null)
                    existing.Window.MakeKeyAndOrderFront(AppDelegate.Instance());
                else
                {
                    var window = AppDelegate.CreateTraceWindow();
                    if (window != null)
                    {
                        if (AppDelegate.Instance().HandleDefaultConfig() && _agentComboBox.SelectedIndex > 0)
                        {
                            ((Events.SessionBase)window.ViewModel).Advance(_agentComboBox.SelectedId);
                            window.OpenIPAddress(row.Device.IPAddress, _agentComboBox.SelectedId);
                        }
                        else
                            window.OpenIPAddress(row.Device.IPAddress, null);
                    }
                }
            }
        }

        private void AddSelectedToSummaryBtn_Activated(object sender, EventArgs e)
        {
            var rows = GetSelectedRows();
            AddToSummary(rows);
        }

        private void AddAllToSummaryBtn_Activated(object sender, EventArgs e)
        {
            // Adds every row in arrival order, not in the displayed sort order.
            AddToSummary(_rowViewHolders.ToArray());
        }

        private async void ExportToCSVBtn_Activated(object sender, EventArgs e)
        {
            try
            {
                // While scanning, the live device list comes from the scanner; when stopped, the
                // rows already shown are used. Each device becomes one line of its column texts
                // joined by the field separator.
                var strings = ViewModel.IsRunning ? ViewModel.GetDevices().Select(device => string.Join(StringTable.GetDeviceFieldSeparator(), device.GetColumnTexts())).ToList() : null;
                if (strings == null)
                    strings = _rowViewHolders.Select(row => string.Join(
                        StringTable.GetDeviceFieldSeparator(), row.Device.GetColumnTexts())).ToList();
                if (strings == null)
                    throw new Exception(StringTable.CachedString879());
                var saveDialog = new SaveFileDialog(
                    StringTable.CachedString880(),
                    StringTable.CachedString881(),
                    new string[] { StringTable.CachedString882() });
                // When the save dialog is cancelled, an OperationCanceledException is thrown, and
                // the catch below ignores it without showing a dialog.
                string path = await saveDialog.PickPathAsync();
                var sb = new System.Text.StringBuilder();
                // A header line is written first, followed by one line per device.
                sb.AppendLine(StringTable.CachedString883());
                foreach (var str in strings)
                {
                    sb.AppendLine(str);
                }
                // WriteAllText replaces any existing file at the chosen path.
                System.IO.File.WriteAllText(path, sb.ToString());
                var alert = new NSAlert()
                {
                    MessageText = StringTable.CachedString884(),
                    InformativeText = StringTable.CachedString885()
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                    ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        private void ToggleRunBtn_Activated(object sender, EventArgs e)
        {
            if (ViewModel.IsRunning)
            {
                // The button stays disabled until ViewModel_RunningToggled reports the stop.
                _toggleRunBtn.Enabled = false;
                ViewModel.Stop();
            }
            else
            {
                // A scan only starts if at least one protocol is enabled; otherwise an alert asks
                // the user to enable one.
                if (ViewModel.Protocols.Any(p => p.IsEnabled))
                {
                    // Old results are cleared and the table is reloaded before the new scan
                    // starts, so no stale rows remain.
                    _rowSortMap = null;
                    _rowViewHolders.Clear();
                    ViewExtensions.ClearSelection(_tableView);
                    // If the table still has sort descriptors, the empty list produces an empty
                    // map instead of null; the table stays in sorted mode and new rows get entries
                    // as they arrive.
                    UpdateRowSortMap();
                    _tableView.ReloadData();
                    _toggleRunBtn.Enabled = false;

                    if (AppDelegate.Instance().HandleDefaultConfig() && _agentComboBox.SelectedIndex > 0)
                    {
                        // The agent path starts the scan asynchronously and sends any failure to
                        // the exception dialog.
                        ScanCommandRunner.A(ViewModel.StartAsync(AppDelegate.PingServer(), _agentComboBox.SelectedId),
                            ExceptionReporter.Current.ShowExceptionDialog);
                    }
                    else
                        ViewModel.Start();
                }
                else
                    AlertDialog.ShowMessage(StringConstants.ALERT_ENABLE_METHOD_TO_START);
            }
        }

        /// <summary>
        /// Fills everything below the top controls with the window background and draws a 1-point
        /// separator line at hPos.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            var context = NSGraphicsContext.CurrentContext.GraphicsPort;

            // (ウ`ィンドウkとした)水平線の描画位置
            var hPos = (int)(_toggleRunBtn.Frame.Bottom + PADDING) + 0.5f;
            context.SetFillColor(NSColor.WindowBackground.CGColor);
            context.FillRect(new CGRect(0, hPos, Bounds.Width, Bounds.Height - hPos));


            // (ウ`ィンドウkとした)水平線を引く
            context.MoveTo(0, hPos);
            context.AddLineToPoint(Bounds.Width, hPos);

            // 水平線の色
            context.SetStrokeColor(NSColor.LightGray.CGColor);

            // 水平線の幅
            context.SetLineWidth(1);

            context.StrokePath();
        }

        /// <summary>
        /// Resizes the subviews.
        /// </summary>
        /// <param name="oldSize">Old size.</param>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            // Lays out from the top down: the label, then two columns of two switches, then the
            // run button at the right edge. The bottom row runs right to left starting from the
            // open target button, and the scroll view fills the space between.
            _selectMethodsLabel.Frame = new CGRect(
                PADDING, PADDING / 2,
                _selectMethodsLabel.Bounds.Width, _selectMethodsLabel.Bounds.Height);

            nfloat yPos = _selectMethodsLabel.Frame.Bottom + (PADDING / 2);
            _methodBtnSubnetPing.Frame = new CGRect(
                _selectMethodsLabel.Frame.X + PADDING, yPos,
                _methodBtnSubnetPing.Bounds.Width, _methodBtnSubnetPing.Bounds.Height);

            _methodBtnZeroconf.Frame = new CGRect(
                _methodBtnSubnetPing.Frame.X, _methodBtnSubnetPing.Frame.Bottom,
                _methodBtnZeroconf.Bounds.Width, _methodBtnZeroconf.Bounds.Height);

            // The second switch column starts PADDING to the right of whichever switch in the
            // first column is wider.
            _methodBtnSsdp.Frame = new CGRect(
                Math.Max(_methodBtnSubnetPing.Frame.Right, _methodBtnZeroconf.Frame.Right) + PADDING, _methodBtnSubnetPing.Frame.Y,
                _methodBtnSsdp.Bounds.Width, _methodBtnSsdp.Bounds.Height);

            _methodBtnArp.Frame = new CGRect(
                _methodBtnSsdp.Frame.X, _methodBtnZeroconf.Frame.Y,
                _methodBtnArp.Bounds.Width, _methodBtnArp.Bounds.Height);

            // The run button shares the ARP switch's row only if it fits to the right; for a width
            // of 600 and an ARP right edge of 300, 600 − 300 − 11 = 289 > 150, so it shares the
            // row.
            if (Bounds.Width - _methodBtnArp.Frame.Right - PADDING > _toggleRunBtn.Frame.Width)
                yPos = _methodBtnArp.Frame.Top;
            else
                yPos = _methodBtnArp.Frame.Bottom + (PADDING / 2);

            _toggleRunBtn.Frame = new CGRect(Bounds.Width - PADDING - _toggleRunBtn.Bounds.Width, yPos,
                _toggleRunBtn.Bounds.Width, _toggleRunBtn.Bounds.Height);

            // Add more space
            yPos = _toggleRunBtn.Frame.Bottom + PADDING;

            _openTargetBtn.Frame = new CGRect(Bounds.Width - _openTargetBtn.Bounds.Width - PADDING, Bounds.Height - _openTargetBtn.Bounds.Height - PADDING,
                _openTargetBtn.Bounds.Width, _openTargetBtn.Bounds.Height);

            _addAllToSummaryBtn.Frame = new CGRect(_openTargetBtn.Frame.X - _addAllToSummaryBtn.Bounds.Width - PADDING, _openTargetBtn.Frame.Y,
                _addAllToSummaryBtn.Bounds.Width, _addAllToSummaryBtn.Bounds.Height);

            _addSelectedToSummaryBtn.Frame = new CGRect(_addAllToSummaryBtn.Frame.X - _addSelectedToSummaryBtn.Bounds.Width - PADDING, _openTargetBtn.Frame.Y,
                _addSelectedToSummaryBtn.Bounds.Width, _addSelectedToSummaryBtn.Bounds.Height);


            _exportToCSVBtn.Frame = new CGRect(this.GetExportToCSVBtnLeft(), _addSelectedToSummaryBtn.Frame.Y,
                _exportToCSVBtn.Bounds.Width, _exportToCSVBtn.Bounds.Height);

            // The table starts PADDING below the run button and ends above the bottom button row;
            // the 22 is two paddings, leaving a margin on each side.
            _scrollView.Frame = new CGRect(PADDING, yPos + PADDING,
                Bounds.Width - 22, _addSelectedToSummaryBtn.Frame.Top - yPos - 22);

            // The agent combo box is positioned on every layout pass, along with the other
            // controls.
            this.UpdateAgentComboBox();

            base.ResizeSubviewsWithOldSize(oldSize);
        }

        private nfloat GetExportToCSVBtnLeft()
        {
            var licenseManager = AppDelegate.CurrentLicense();
            // In Pro mode the export button sits left of the summary buttons; otherwise those
            // buttons are not shown, so it sits left of the open target button.
            return licenseManager.IsProMode() ? _addSelectedToSummaryBtn.Frame.X - _exportToCSVBtn.Bounds.Width - PADDING :
                _openTargetBtn.Frame.X - _exportToCSVBtn.Bounds.Width - PADDING;
        }
        #endregion

        /// <summary>
        /// A view-based table source that holds no rows itself: it sends every request to the
        /// owning view's delegates and reports sort changes through an event.
        /// </summary>
        private class DeviceTableSource : NSTableViewSource
        {
            private Func<NSTableColumn, int, NSView> _getRow;
            private Func<int> _getRowCount;

            public event Action SortDescriptorsChangedEvent;

            public DeviceTableSource(Func<NSTableColumn, int, NSView> getRow, Func<int> getRowCount)
            {
                _getRow = getRow;
                _getRowCount = getRowCount;
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                return _getRow(tableColumn, (int)row);
            }

            public override nint GetRowCount(NSTableView tableView)
            {
                return _getRowCount();
            }

            /// <summary>
            /// Only signals the change; the owning view reads the new descriptors from the table
            /// itself in UpdateRowSortMap.
            /// </summary>
            public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
            {
                SortDescriptorsChangedEvent?.Invoke();
            }
        }
    }
}
