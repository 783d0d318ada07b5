// Stand-in for the macOS AppKit framework: table and outline views with their data sources and delegates. Nothing draws; rows are asked of the source.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        NSIndexSet selectedRows = new NSIndexSet();

        public NSTableView()
        {
        }

        public NSTableView(CGRect frameRect) : base(frameRect)
        {
        }

        public NSTableView(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler DoubleClick;

        public NSTableViewDataSource DataSource { get; set; }

        public NSTableViewDelegate Delegate { get; set; }

        public NSTableViewSource Source { get; set; }

        public NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];

        public bool AllowsEmptySelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        public bool UsesAlternatingRowBackgroundColors { get; set; }

        public NSTableViewGridStyle GridStyleMask { get; set; }

        public nint ClickedRow { get; set; } = -1;

        public NSIndexSet SelectedRows => selectedRows;

        public nint SelectedRow => selectedRows.Count == 0 ? -1 : (nint)(long)selectedRows.First();

        public NSColor BackgroundColor { get; set; }

        public bool AllowsColumnResizing { get; set; } = true;

        public NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }

        public NSTableViewRowSizeStyle RowSizeStyle { get; set; }

        public NSView HeaderView { get; set; } = new NSView();

        public CGSize IntercellSpacing { get; set; }

        public nfloat RowHeight { get; set; } = 17;

        public nint RowCount => Source?.GetRowCount(this) ?? DataSource?.GetRowCount(this) ?? 0;

        public nint ColumnCount => columns.Count;

        public NSTableColumn[] TableColumns() => columns.ToArray();

        public nint FindColumn(NSString identifier) => columns.FindIndex(c => c.Identifier == identifier);

        public void MoveColumn(nint oldIndex, nint newIndex)
        {
            var column = columns[(int)oldIndex];
            columns.RemoveAt((int)oldIndex);
            columns.Insert((int)newIndex, column);
        }

        public void SizeLastColumnToFit()
        {
        }

        public void NoteNumberOfRowsChanged()
        {
        }

        public void ScrollRowToVisible(nint row)
        {
        }

        public bool IsRowSelected(nint row) => selectedRows.Contains((nuint)(long)row);

        public void DeselectAll(NSObject sender) => selectedRows = new NSIndexSet();

        public void AddColumn(NSTableColumn tableColumn) => columns.Add(tableColumn);

        public void ReloadData()
        {
        }

        public nint GetRow(CGPoint point) => -1;

        public NSView MakeView(string identifier, NSObject owner) => null;

        public void SelectRow(nint row, bool byExtendingSelection) =>
            SelectRows(new NSIndexSet(row), byExtendingSelection);

        public virtual void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            selectedRows = byExtendingSelection ? new NSIndexSet(selectedRows.Concat(indexes)) : indexes;
        }

        public virtual void RowViewAdded(NSTableRowView rowView, nint row)
        {
        }
    }

    public class NSOutlineView : NSTableView
    {
        public NSOutlineView()
        {
        }

        public NSOutlineView(IntPtr handle) : base(handle)
        {
        }

        public new NSOutlineViewDataSource DataSource { get; set; }

        public new NSOutlineViewDelegate Delegate { get; set; }

        public new nint RowCount => DataSource?.GetChildrenCount(this, null) ?? 0;

        public NSObject ItemAtRow(nint row) => DataSource?.GetChild(this, row, null);

        /// <summary>Selecting rows tells the delegate, as the selection-changed notification does.</summary>
        public override void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            base.SelectRows(indexes, byExtendingSelection);
            Delegate?.SelectionDidChange(null);
        }

        public void ExpandItem(NSObject item, bool expandChildren)
        {
        }

        public void ReloadItem(NSObject item, bool reloadChildren)
        {
        }
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; set; }

        public string Title { get; set; }

        public nfloat Width { get; set; } = 100;

        public bool Hidden { get; set; }

        public bool Editable { get; set; } = true;

        public string HeaderToolTip { get; set; }

        public NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();

        public NSTableColumnResizing ResizingMask { get; set; }

        public NSSortDescriptor SortDescriptorPrototype { get; set; }
    }

    public class NSTableRowView : NSView
    {
        public NSTableRowView()
        {
        }

        public NSTableRowView(IntPtr handle) : base(handle)
        {
        }

        public virtual bool Selected { get; set; }

        public virtual NSView ViewAtColumn(nint column) => null;

        public virtual void DrawBackground(CGRect dirtyRect)
        {
        }

        public virtual void DrawSelection(CGRect dirtyRect)
        {
        }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;

        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
        }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }

    public class NSTableViewSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;

        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

        public virtual NSTableRowView GetRowView(NSTableView tableView, nint row) => null;

        public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => 17;

        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;

        public virtual void SelectionDidChange(NSNotification notification)
        {
        }

        public virtual void SelectionIsChanging(NSNotification notification)
        {
        }

        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
        }
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;

        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;

        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;

        public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

        public virtual void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
        }
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSCell GetCell(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

        public virtual bool ShouldEditTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => false;

        public virtual bool ShouldSelectItem(NSOutlineView outlineView, NSObject item) => true;

        public virtual void SelectionDidChange(NSNotification notification)
        {
        }
    }

    public class NSComboBoxDataSource : NSObject
    {
        public virtual nint ItemCount(NSComboBox comboBox) => 0;

        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;

        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
    }

    public class NSComboBoxDelegate : NSObject
    {
        public virtual void SelectionChanged(NSNotification notification)
        {
        }

        public virtual void WillPopUp(NSNotification notification)
        {
        }
    }
}
