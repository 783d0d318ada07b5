/*
 * Shows stored sessions in a multi-select table and lets the user open them, delete them, view
 * their traces or mark them, while each row's sample count is filled in afterwards.
 * LoadSessionsAsync gets snapshots from the ping server and wraps each non-Sentinel one in a
 * SessionRow, which the table's delegate keeps. It then queries sample counts one session at a
 * time. The delegate's Rows list is the shared state: the data source counts and re-sorts it, the
 * delegate builds views from it, and selected indexes map straight into it, so its order must
 * match the displayed order. Column titles serve as cell keys, column identifiers and sort keys,
 * which ties ColumnDefinition, SessionRow and GetSortKey together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Foundation;
using AppKit;

using PingPlotter.Mac;
using Seldevel.Persistence;
using Seldevel.Controller;
using App.Platform;
using AppShell;
using Ui;
using Menus;
using Controls;
using ViewExtensions = Controls.ViewExtensions;

namespace AppUi {
	public class SessionManagerController : NSViewController
    {
        public NSTableView SessionTable { get; private set; }
        public ModalWindow WindowController { get; set; }

        /// <summary>
        /// Each LoadSessionsAsync call creates a new one, and CancelLoading signals it so the
        /// sample-count loop stops before its next query.
        /// </summary>
        private CancellationTokenSource cancellationSource;

        public SessionManagerController()
        {
            // The table, its delegate, its data source and its context menu all exist once
            // construction returns.
            InitializeTable();
        }

        private NSMenu CreateContextMenu()
        {
            // Automatic enabling is off, so the items keep whatever enabled state the will-open
            // handler below sets.
            ActionMenuItem menu = new ActionMenuItem(null, null) { AutoEnablesItems = false };
            NSMenuItem openItem = new NSMenuItem
            {
                Title = StringTable.Db(),
                Enabled = true,
                State = NSCellStateValue.Off
            };
            openItem.Activated += (sender, e) => OpenSelectedAsync();
            NSMenuItem deleteItem = new NSMenuItem {
                Title = StringTable.DC(),
                Enabled = true,
                State = NSCellStateValue.Off
            };
            deleteItem.Activated += (sender, e) => DeleteSelectedSessions();
            NSMenuItem viewTracesItem = new NSMenuItem {
                Title = StringTable.Dc(),
                Enabled = true,
                State = NSCellStateValue.Off
            };
            viewTracesItem.Activated += (sender, e) => OpenSelectedTraces();
            NSMenuItem markItem = new NSMenuItem
            {
                Title = StringTable.DD(),
            };
            markItem.Activated += (sender, e) => SetMarked(true);
            NSMenuItem unmarkItem = new NSMenuItem
            {
                Title = StringTable.Dd(),
            };
            unmarkItem.Activated += (sender, e) => SetMarked(false);
            menu.AddItem(openItem);
            menu.AddItem(deleteItem);
            menu.AddItem(viewTracesItem);
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(markItem);
            menu.AddItem(unmarkItem);

            // This runs each time the menu opens. Open, delete and view-traces need any selection.
            // Mark needs a selected row whose checkbox is off, and unmark needs one whose checkbox
            // is on. With two rows selected, one checked and one not, both mark and unmark are
            // enabled.
            menu.AddWillOpen(new Action(() =>
            {
                var td = GetSelectedRows();
                deleteItem.Enabled = viewTracesItem.Enabled = openItem.Enabled = td.Any();
                markItem.Enabled = td.Any(sm => sm.HasCheckbox && sm.GetCheckbox().State == NSCellStateValue.Off);
                unmarkItem.Enabled = td.Any(sm => sm.HasCheckbox && sm.GetCheckbox().State == NSCellStateValue.On);
            }));
            return menu;
        }

        public void CancelLoading()
        {
            cancellationSource.Cancel();
        }

        void SetMarked(bool marked)
        {
            // Only selected rows that have a checkbox and are in the opposite state are kept.
            // Marking two selected rows, one on and one off, changes just the off one.
            var list = GetSelectedRows().Where(x => x.HasCheckbox).Where(result => result.GetCheckbox().State == (marked ? NSCellStateValue.Off : NSCellStateValue.On));
            foreach (var res in list)
            {
                res.GetCheckbox().State = marked ? NSCellStateValue.On : NSCellStateValue.Off;
                // Setting State from code does not raise the checkbox's Activated event, so the
                // collector's mode is applied here directly.
                this.ApplyDynamicDnsMode(res);
            }
        }

        public void DeleteSelectedSessions() {
            var savedSources = ((SessionTableDelegate)SessionTable.Delegate).Rows;
            // ForEachSelected resolves the selection into an array of rows before the loop, so
            // removing rows from the list does not shift the rows still to be processed.
            ForEachSelected((res)=>
            {
                AppDelegate.PingServer().DeleteSession(res.Session.SessionID);
                savedSources.Remove(res);
            });
            // Until this reload, the table still holds the old row count.
            SessionTable.ReloadData();
        }

        public void OpenSelectedTraces() {
            ForEachSelected((smr) => {
                // Each selected session gets a trace window. Whatever GetKeyTraceWindow returns
                // right afterwards is asked to save its trace file; if it returns null, nothing is
                // saved.
                AppDelegate.OpenTraceWindow(smr.Session.SessionID, null, true);
                Menus.TraceWindowController newWindow = AppDelegate.GetKeyTraceWindow(false);
                newWindow?.SaveTraceFileAsync(false);
            });
        }

        /// <summary>
        /// This is async void and is called from menu items and double-click, which cannot observe
        /// failures, so every exception is caught below and shown in a dialog.
        /// </summary>
        public async void OpenSelectedAsync()
        {
            try
            {
                int selectedCount = GetSelectedRows().Count();

                // Under pro mode, any count other than one, including zero, takes the summary
                // path. Otherwise each selected session opens in its own trace window.
                if (selectedCount != 1 && AppDelegate.CurrentLicense().IsProMode())
                {
                    await AppDelegate.OpenAllTargetsSummaryAsync();
                    SummaryWindowController traceWindow = AppDelegate.OpenSummaryWindows().FirstOrDefault(trw => trw.ViewModel.IsAllTargets());

                    // The grid's existing selection is cleared so that only the sessions loaded
                    // below end up selected.
                    ViewExtensions.ClearSelection(((TraceWindowController2)traceWindow).GridTableView());

                    List<string> selectedIDs = new List<string>();
                    ForEachSelected((sm) =>
                    {
                        AppDelegate.PingServer().LoadSession(sm.Session.SessionID);
                        selectedIDs.Add(sm.Session.SessionID);
                    });

                    // This waits one second off the main thread, then on the main thread selects
                    // every grid row whose collector session ID is among the loaded ones. Rows
                    // that have not appeared by then stay unselected.
                    await Task.Run(async () => {
                        await Task.Delay(1000);
                        BeginInvokeOnMainThread(()=> {
                        foreach (var gridRow in ((TraceWindowController2)traceWindow).GridTableView().Rows)
                        {
                            if (selectedIDs.Any((x) => x == gridRow.GetRowData().Collector.SessionID)) {
                                var index = ((TraceWindowController2)traceWindow).GridTableView().Rows.IndexOf(gridRow);
                                ((TraceWindowController2)traceWindow).GridTableView().SelectRow(index, true);
                            }
                        }
                        });
                    });
                }
                else
                {
                    ForEachSelected((sm) => { AppDelegate.OpenTraceWindow(sm.Session.SessionID, null, true); });
                }

                // The manager window closes only if something was selected, so double-clicking
                // with no selection leaves it open.
                if (selectedCount > 0)
                {
                    WindowController.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Only the hosting modal window is closed; nothing else is refreshed here.
        /// </summary>
        public void RefreshMainWindow()
        {
            WindowController.Close();
        }

        private void ForEachSelected(Action<SessionRow> action)
        {
            var selectedRows = GetSelectedRows();
            foreach (var row in selectedRows)
            {
                action(row);
            }
        }

        /// <summary>
        /// Selected indexes map straight into the delegate's Rows list, which works because
        /// SortRows reorders that list to match the display; selected indexes {0, 2} return Rows[0]
        /// and Rows[2]. The result is an array, so later changes to Rows do not affect it.
        /// </summary>
        private SessionRow[] GetSelectedRows()
        {
            var td = ((SessionTableDelegate)SessionTable.Delegate).Rows;
            return SessionTable.SelectedRows.Select(i => td[(int)i]).ToArray();
        }

        /// <summary>
        /// Runs a blocking informational alert whose message is formatted with the given name.
        /// </summary>
        private void ShowAlert(string name)
        {
            var alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                MessageText = String.Format(StringTable.DE(), name),
                InformativeText = StringTable.De()
            };
            alert.RunModal();
        }

        private void InitializeTable()
        {
            SessionTable = new NSTableView();
            // Each column's title becomes its identifier and its sort key; see AddColumn.
            ColumnDefinition.CreateColumns().ForEach(AddColumn);

            // The data source keeps no rows itself and reaches the shared Rows list by casting the
            // delegate, so the delegate must stay a SessionTableDelegate.
            SessionTable.Delegate = new SessionTableDelegate();
            SessionTable.DataSource = new SessionTableDataSource();
            SessionTable.UsesAlternatingRowBackgroundColors = true;
            SessionTable.AllowsMultipleSelection = true;
            SessionTable.Menu = CreateContextMenu();

            SessionTable.DoubleClick += (sender, e) => OpenSelectedAsync();

        }

        /// <summary>
        /// WindowController must already be set, because the loading sheet is attached to the
        /// window of its content view.
        /// </summary>
        public async Task LoadSessionsAsync()
        {
            var loadingSheet = LoadingSheet.Show(true, StringTable.CachedString766(), WindowController.GetContentView().Window);

            cancellationSource = new CancellationTokenSource();
            // Stored sessions are fetched on a thread-pool thread, and the rest of the method
            // continues after the await.
            var allResults = await Task.Run(() => AppDelegate.PingServer().GetAllStoredSessions());
            var savedSources = ((SessionTableDelegate)SessionTable.Delegate);
            // Sentinel-mode sessions are dropped and the rest are added newest end time first.
            // Each AddSnapshot appends to the delegate's Rows and builds that row's cells.
            var sourcesStorage = allResults.Where(x => x.CollectorMode != CollectorMode.Sentinel).OrderByDescending(x => x.EndTime).Select(srr => savedSources.AddSnapshot(srr)).ToList();

            // Only rows that have a checkbox get a click handler.
            sourcesStorage.ForEach(AttachCheckboxHandler);

            SessionTable.ReloadData();
            // Sorting descending on the session-end key matches the EndTime-descending order just
            // applied, so the header indicator agrees with the rows.
            SessionTable.SortDescriptors = new NSSortDescriptor[] { new NSSortDescriptor(StringTable.CachedString755(), false) };

            // Sample counts are fetched one session at a time, each awaited before the next, so
            // the table fills in row by row.
            foreach (var lb in sourcesStorage)
            {
                // This is checked before each query. Cancelling hides the loading sheet and leaves
                // the remaining rows with the count they were built with.
                if (cancellationSource.IsCancellationRequested)
                {
                    loadingSheet?.CancelToken.Cancel();
                    return;
                }

                // UpdateSampleCount shows -1 as its own placeholder text. The query's result, or
                // -2 on failure, replaces it.
                var sampleCount = -1L;
                try
                {
                    sampleCount = await AppDelegate.PingServer().GetSampleCountForSession(lb.Session.SessionID);
                }
                catch (OperationCanceledException)
                {
                     loadingSheet?.CancelToken.Cancel();
                     return;
                }
                catch
                {
                    // Just use -2 so that the session will still be displayed in the session manager
                    sampleCount = -2;
                }
                    
                // Cell text is changed on the main thread.
                InvokeOnMainThread(() => lb.UpdateSampleCount(sampleCount));
            }

            // The loading sheet is dismissed through its token on every exit path: normal end, the
            // cancellation check and a cancelled query.
            loadingSheet?.CancelToken.Cancel();
        }

        /// <summary>
        /// A user click on the checkbox raises Activated, which pushes the new state to the
        /// session's collector.
        /// </summary>
        private void AttachCheckboxHandler(SessionRow row)
        {
            if (row.HasCheckbox)
            {
                NSButton checkbox = row.GetCheckbox();
                checkbox.Activated += (sender, e) => ApplyDynamicDnsMode(row);
            }
        }

        /// <summary>
        /// The collector is resolved in two steps, session ID to collector ID to collector. Its
        /// dynamic DNS mode becomes Auto when the checkbox is on and Off otherwise. If no collector
        /// is found, nothing changes.
        /// </summary>
        private void ApplyDynamicDnsMode(SessionRow thisSessionForClientCheckbox)
        {
            NSButton thisItemCheckbox = thisSessionForClientCheckbox.GetCheckbox();

            string collectorId = AppDelegate.PingServer().GetCollectorIDBySessionID(thisSessionForClientCheckbox.Session.SessionID);
            var collectorInSessions = AppDelegate.PingServer().GetCollectorByID(collectorId);

            collectorInSessions?.SetDynamicDnsMode(thisItemCheckbox.State == NSCellStateValue.On ? DynamicDnsMode.Auto : DynamicDnsMode.Off);
        }

        /// <summary>
        /// The title is used as the column identifier, the header text and the sort key, so it must
        /// equal the keys that SessionRow stores its cells under and the keys GetSortKey
        /// recognises.
        /// </summary>
        private void AddColumn(ColumnDefinition n)
        {
            NSSortDescriptor columnSorter = new NSSortDescriptor(n.Title, true);

            var column = new NSTableColumn(n.Title);
            column.HeaderCell.StringValue = n.Title;
            column.Width = (nfloat)n.Width;
            // The prototype is ascending; a header click makes the table change its sort
            // descriptors and SortDescriptorsChanged reorders Rows.
            column.SortDescriptorPrototype = columnSorter;
            // add column to view
            SessionTable.AddColumn(column);
        }

        private class SessionTableDelegate : NSTableViewDelegate
        {
            private const string CellIdentifier = "sessionManagerTableCell";

            /// <summary>
            /// This order is the display order. SortRows replaces the list instead of sorting it in
            /// place, so a reference taken earlier keeps the old order.
            /// </summary>
            public List<SessionRow> Rows { get; private set; } = new List<SessionRow>();

            public SessionRow AddSnapshot(ISessionSnapshot item)
            {
                var vc = new SessionRow(item);
                Rows.Add(vc);
                return vc;
            }

            /// <summary>
            /// Returns null when the table asks for a row past the end of the list, for example
            /// between a change to Rows and the next reload. Otherwise the cell is looked up by the
            /// column's identifier, which is its title.
            /// </summary>
            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                if (Rows.Count <= row)
                {
                    return null;
                }

                var lb = Rows[(int)row];
                var lbView = lb.GetCell(tableColumn.Identifier);
                return lbView;
            }

            /// <summary>
            /// Maps a column key to a comparable value for the row. The checkbox column compares
            /// the checkbox state text when the row has a checkbox and the display name otherwise.
            /// Any key that matches no case throws.
            /// </summary>
            private IComparable GetSortKey(SessionRow a, string key)
            {
                var session = a.Session;
                switch (key)
                {
                    case var _ when key == StringTable.CachedString752():         // Target IP
                        return global::A.g.B(session.TargetIP);
                 
                    case var _ when key == StringTable.CachedString753():         // Target Name
                        return session.TargetName;
                    case var _ when key == StringTable.CachedString754():         // Session Start
                        return session.StartTime;
                    case var _ when key == StringTable.CachedString755():         // Session End
                        return session.EndTime;
                    case var _ when key == StringTable.CachedString756():         // Pings
                        return session.State;
                    case var _ when key == StringTable.CachedString757():
                        return a.HasCheckbox ? a.GetCheckbox().State.ToString() : a.DisplayName;
                    case var _ when key == StringTable.CachedString758():         // Samples
                        return session.SampleCount;
                    case var _ when key == StringTable.CachedString759():         // Client
                        return a.GetSentinelDisplayName();
                    default:
                        throw new Exception(StringTable.CachedString760());
                }
            }

            /// <summary>
            /// Sorts by the given descriptor's key only. Ties keep their previous relative order,
            /// because LINQ ordering is stable.
            /// </summary>
            public void SortRows(NSSortDescriptor sortDescriptor)
            {
                if (sortDescriptor.Ascending)
                {
                    Rows = Rows.OrderBy(x => GetSortKey(x, sortDescriptor.Key)).ToList();
                }
                else
                {
                    Rows = Rows.OrderByDescending(x => GetSortKey(x, sortDescriptor.Key)).ToList();
                }
            }
        }

        /// <summary>
        /// Holds one view per column for a session. The views are created in the constructor and
        /// afterwards only updated.
        /// </summary>
        private class SessionRow
        {
            /// <summary>
            /// Keyed by column title, so every column from CreateColumns needs an entry here or
            /// GetCell throws.
            /// </summary>
            private Dictionary<string, NSView> cells = new Dictionary<string, NSView>();
            public ISessionSnapshot Session { get; private set; }

            /// <summary>
            /// Being static, this reads the current culture's short date and short time patterns
            /// once, when SessionRow is first used, and reuses them for every row.
            /// </summary>
            private static readonly string DateTimeFormat = string.Concat(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, StringTable.aj(), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
            public string samplePrefix = StringTable.CachedString761();

            public SessionRow(ISessionSnapshot res)
            {
                this.Session = res;
                BuildCells();
            }

            public void UpdateSampleCount(long sampleCount)
            {
                // The count is written back into the snapshot, so sorting on the samples column
                // sees the new value.
                this.Session.SampleCount = sampleCount;

                // The count is rounded to the nearest ten after the prefix. 1234 gives 1230; 1235
                // gives 1240 and 1245 also gives 1240, because Math.Round rounds halves to even.
                string sampleCountStr = samplePrefix + $"{((int)Math.Round((this.Session.SampleCount / 10.0))) * 10}";
                // -2 (the query failed) and -1 each replace the number with their own string.
                if (sampleCount == -2)
                {
                    sampleCountStr = StringTable.CachedString762();
                }
                else if (sampleCount == -1)
                {
                    sampleCountStr = StringTable.cS();
                }

                ((cells[StringTable.CachedString758()] as NSTextField)).StringValue = sampleCountStr;              // Sample Count
                ((cells[StringTable.CachedString758()] as NSTextField)).Alignment = NSTextAlignment.Right;
            }

            public string DisplayName { get; private set; }

            private bool IsMatchingSentinel(IClientSentinelInfo ci) {
                return ci.UniqueID == this.Session.SentinelID;
            }

            /// <summary>
            /// A session without a SentinelID gets a fixed default. One whose ID is not in
            /// AppDelegate.sentinelList gets a separate fallback string.
            /// </summary>
            public string GetSentinelDisplayName()
            {
                string collectorName = StringTable.aQ();
                if (!string.IsNullOrEmpty(this.Session.SentinelID))
                {
                    collectorName = AppDelegate.sentinelList.FirstOrDefault(IsMatchingSentinel)?.DisplayString ?? StringTable.CachedString763();
                }
                return collectorName;
            }

            public bool HasCheckbox { get; private set; }

            public void BuildCells() {
                var textFields = new string[][]{
                    new string[]{StringTable.CachedString753(), this.Session.TargetName},               // Target Name
                    new string[]{StringTable.CachedString752(), this.Session.TargetIP?.ToString() ?? StringTable.CachedString764()},// Target IP
                    new string[]{StringTable.CachedString754(), this.Session.StartTime.ToLocalTime().ToString(DateTimeFormat)},     // Session Start
                    new string[]{StringTable.CachedString755(), this.Session.EndTime.ToLocalTime().ToString(DateTimeFormat)},     // Session End
                    new string[]{StringTable.CachedString758(), StringTable.M()},                                   // Sample Count
                    new string[]{StringTable.CachedString756(), this.Session.State.ToString()},                    // Ping Count
                    new string[]{StringTable.CachedString759(), GetSentinelDisplayName()}                        // Collector
                };

                // Each text column gets a non-editable, borderless text field whose identifier and
                // key are the column key.
                foreach (var tf in textFields) {
                    var key = tf[0];
                    var textField = this.CreateTextField(key);
                    textField.StringValue = tf[1];
                    cells[key] = textField;
                }
                // Replaces the placeholder sample text with the count formatted from the snapshot.
                UpdateSampleCount(this.Session.SampleCount);                                   // Sample Count

                NSView thisItemView;

                bool dynamicDnsEnabled;
                // The out flag decides whether the row gets a checkbox. The returned string is
                // kept as DisplayName, which is shown in the text-field case and used for sorting.
                this.DisplayName = global::B.Br.A(this.Session, out dynamicDnsEnabled);
                this.HasCheckbox = dynamicDnsEnabled;

                
                if (dynamicDnsEnabled)
                {
                    NSButton checkbox = new NSButton();
                    checkbox.SetButtonType(NSButtonType.Switch);
                    // The checkbox starts on when the session's mode is Auto and off for any other
                    // mode.
                    checkbox.State = this.Session.DynamicDnsMode == DynamicDnsMode.Auto ? NSCellStateValue.On : NSCellStateValue.Off;
                    checkbox.Title = StringTable.CachedString765();
                    thisItemView = checkbox as NSView;
                }
                else
                {
                    // Without a checkbox, the column shows the display name in a disabled text
                    // field.
                    NSTextField textField = this.CreateTextField(StringTable.CachedString757());
                    textField.StringValue = this.DisplayName;        // Client Tag Name
                    textField.Enabled = false;
                    thisItemView = textField as NSView;
                }

                cells[StringTable.CachedString757()] = thisItemView;
            }

            public NSView GetCell(string key)
            {
                return cells[key];
            }

            /// <summary>
            /// Returns null for rows whose column holds a text field, so callers test HasCheckbox
            /// first.
            /// </summary>
            public NSButton GetCheckbox() {
                return GetCell(StringTable.CachedString757()) as NSButton;
            }

            private NSTextField CreateTextField(string identifier)
            {
                return new NSTextField()
                {
                    Identifier = identifier,
                    LineBreakMode = NSLineBreakMode.TruncatingTail,
                    Bordered = false,
                    Selectable = false,
                    Editable = false,
                    BackgroundColor = NSColor.Clear
                };
            }
        }

        /// <summary>
        /// Describes one table column: its title, which is used as a key everywhere, and its
        /// initial width.
        /// </summary>
        private class ColumnDefinition
        {
            public string Title { get; private set; }

            public const string TargetNameColumn = "Target Name";
            public const string TargetIpColumn = "Target IP";
            public const string SessionStartColumn = "Session Start";
            public const string SessionEndColumn = "Session End";
            public const string SamplesColumn = "Samples";
            public const string StateColumn = "State";
            public const string FollowIpColumn = "Follow IP Changes";
            public const string ClientColumn = "Client";

            public float Width { get; private set; }

            private ColumnDefinition()
            {
            }

            /// <summary>
            /// The width defaults to 1 when it is omitted.
            /// </summary>
            public ColumnDefinition(string n, float i = 1.0f)
            {
                this.Title = n;
                this.Width = i;
            }

            /// <summary>
            /// The list order is the left-to-right column order, and each title must also be a key
            /// in SessionRow.BuildCells.
            /// </summary>
            public static List<ColumnDefinition> CreateColumns()
            {
                return new List<ColumnDefinition>(new ColumnDefinition[] {
                    new ColumnDefinition(StringTable.CachedString753(), 130),              // Target Name
                    new ColumnDefinition(StringTable.CachedString752(), 120),              // Target IP
                    new ColumnDefinition(StringTable.CachedString757(), 110),
                    new ColumnDefinition(StringTable.CachedString754(), 130),              // Session Start
                    new ColumnDefinition(StringTable.CachedString755(), 130),              // Session End
                    new ColumnDefinition(StringTable.CachedString758(), 65),               // Samples
                    new ColumnDefinition(StringTable.CachedString756(), 70),               // Pings
                    new ColumnDefinition(StringTable.CachedString759(), 70),               // Client
                });
            }
        }

        private class SessionTableDataSource : NSTableViewDataSource
        {
            /// <summary>
            /// The row count comes from the delegate's Rows, so the data source keeps no state of
            /// its own.
            /// </summary>
            public override nint GetRowCount(NSTableView tableView)
            {
                return (tableView.Delegate as SessionTableDelegate).Rows.Count;
            }

            /// <summary>
            /// When the old array is non-empty and the count changed, only the new descriptors that
            /// are not in the old array are kept; otherwise all new ones are kept, and the first is
            /// used. Old [End] with new [Start, End] gives [Start]. [End ascending] replaced by
            /// [End descending] keeps the lengths equal, so End descending is used.
            /// </summary>
            public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
            {
                List<NSSortDescriptor> newDesc = new List<NSSortDescriptor>();
                if (oldDescriptors != null && oldDescriptors.Any() && oldDescriptors.Length != tableView.SortDescriptors.Length)
                {
                    var u = tableView.SortDescriptors.Intersect(oldDescriptors);
                    foreach (NSSortDescriptor desc in tableView.SortDescriptors)
                    {
                        if (!u.Contains(desc))
                            newDesc.Add(desc);
                    }
                }
                else
                {
                    newDesc = tableView.SortDescriptors.ToList();
                }

                NSSortDescriptor sortDescriptor = newDesc.First();
                (tableView.Delegate as SessionTableDelegate).SortRows(sortDescriptor);

                // The reload redraws the rows in their new order, and from then on selection
                // indexes refer to that order.
                tableView.ReloadData();
            }
        }
    }
}
