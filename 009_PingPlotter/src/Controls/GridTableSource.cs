/*
 * Serves as the NSTableView source, passing each table callback to a delegate supplied at
 * construction. This keeps row count, cell views, row views, heights, selection rules and sort
 * handling in the code that builds the table. Each override calls its stored delegate directly
 * with no null check and returns the delegate's result unchanged. Every delegate the table will
 * invoke must therefore be non-null.
 */
using AppKit;
using Foundation;
using System;

namespace Controls
{
    public class GridTableSource : NSTableViewSource
    {
        /// <summary>
        /// Each delegate type matches the signature of the NSTableViewSource override it backs,
        /// without the notification argument for the selection callbacks.
        /// </summary>
        public delegate NSView ViewProvider(NSTableView tableView, NSTableColumn tableColumn, nint row);
        public delegate nfloat RowHeightProvider(NSTableView tableView, nint row);
        public delegate NSTableRowView RowViewProvider(NSTableView tableView, nint row);
        public delegate nint RowCountProvider(NSTableView tableView);
        public delegate bool RowSelectionTester(NSTableView tableView, nint row);
        public delegate void SortDescriptorsHandler(NSTableView tableView, NSSortDescriptor[] oldDescriptors);
        readonly GridTableSource.ViewProvider viewProvider;
        readonly GridTableSource.RowHeightProvider rowHeightProvider;
        readonly GridTableSource.RowViewProvider rowViewProvider;
        readonly GridTableSource.RowCountProvider rowCountProvider;
        readonly GridTableSource.RowSelectionTester rowSelectionTester;
        readonly GridTableSource.SortDescriptorsHandler sortDescriptorsHandler;
        readonly Action selectionDidChange;
        readonly Action selectionIsChanging;

        /// <summary>
        /// The parameter order differs from the field order: row count comes second and row height
        /// third. Positional arguments must follow this list.
        /// </summary>
        public GridTableSource(GridTableSource.ViewProvider getViewForItem, GridTableSource.RowCountProvider getRowCount, GridTableSource.RowHeightProvider getRowHeight, GridTableSource.RowSelectionTester shouldSelectRow, GridTableSource.RowViewProvider getRowView, GridTableSource.SortDescriptorsHandler sortDescriptorsChanged, Action selectionDidChange, Action selectionIsChanging)
        {
            viewProvider = getViewForItem;
            rowCountProvider = getRowCount;
            rowHeightProvider = getRowHeight;
            rowSelectionTester = shouldSelectRow;
            this.selectionDidChange = selectionDidChange;
            this.selectionIsChanging = selectionIsChanging;
            rowViewProvider = getRowView;
            sortDescriptorsHandler = sortDescriptorsChanged;
        }

        /// <summary>
        /// Only the previous descriptors are passed on; the current ones stay readable on
        /// tableView.
        /// </summary>
        public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            sortDescriptorsHandler(tableView, oldDescriptors);
        }
        public override nint GetRowCount(NSTableView tableView)
        {
            return rowCountProvider(tableView);
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return viewProvider(tableView, tableColumn, row);
        }
        public override NSTableRowView GetRowView(NSTableView tableView, nint row)
        {
            return rowViewProvider(tableView, row);
        }

        /// <summary>
        /// The height comes entirely from the supplied delegate, per row, each time the table asks.
        /// </summary>
        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            return rowHeightProvider(tableView, row);
        }
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return rowSelectionTester(tableView, row);
        }
        /// <summary>
        /// The notification is dropped because the Action takes no arguments. Any selection state
        /// must be read from the table itself.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            selectionDidChange();
        }
        public override void SelectionIsChanging(NSNotification notification)
        {
            selectionIsChanging();
        }

    }
}
