/*
 * Shows rows of strings in a scrollable, view-based AppKit table, and supplies a view base class
 * that turns horizontal mouse drags into an event. ScrollableTable uses a TableGrid as its
 * document view. TableGrid creates one column per title and passes the same column objects and the
 * rows to TableDataSource, which maps each column to its position in a row's string array.
 * DraggableView swaps in a custom cursor while it is hovered or pressed, and raises DragMoved with
 * the horizontal delta while the button is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Platform;
using AppKit;
using AppShell;
using CoreGraphics;
using Foundation;
using Menus;
using Ui;

namespace Controls
{
	public class ScrollableTable : NSScrollView
	{
		TableGrid _table;
		public TableGrid Table
		{
			get {
				return _table;
			}
			private set {
				_table = value;
			}
		}
		public List<NSTableColumn> Columns
		{
			get {
				// Returns the grid's own list, in the order the titles were given.
				return Table.Columns;
			}
		}
		public ScrollableTable(CGRect frame, IEnumerable<string> columns, IEnumerable<string[]> data)
			: base(frame)
		{
			// The grid becomes the document view, so the scroll view scrolls it within this frame.
			Table = new TableGrid(columns, data);
			DocumentView = Table;
			HasVerticalScroller = true;
		}
	}
	public class TableGrid : NSTableView
	{
		List<NSTableColumn> _columns;
		public List<NSTableColumn> Columns
		{
			get { return _columns; }
			private set { _columns = value; }
		}
		public TableGrid(IEnumerable<string> columns, IEnumerable<string[]> data)
			:base()
		{
			Columns = new List<NSTableColumn>();
			foreach (string title in columns) {
				var column = new NSTableColumn(title);
				// The title serves as the column identifier, which the data source reuses for cell
				// views, and as the visible header text.
				column.HeaderCell.StringValue = title;
				AddColumn(column);
				// Columns are stored in the same order as AddColumn, so column i here is index i
				// in each data row.
				Columns.Add(column);
			}
			GridStyleMask = NSTableViewGridStyle.None;
			// The data source receives these same column objects and keys its index map on them.
			Source = new TableDataSource(Columns, data);
			AllowsColumnResizing = true;
		}
	}
	public class TableDataSource : NSTableViewSource
	{
		Dictionary<NSTableColumn, int> _columnIndecies;
		IEnumerable<string[]> _data;
		
		public TableDataSource(List<NSTableColumn> tableColumns, IEnumerable<string[]> data)
		{
			_data = data;
			_columnIndecies = new Dictionary<NSTableColumn, int>();
			// Position i in the column list becomes index i into every row array; for columns
			// Host, Latency the row {"a","12"} shows "12" under Latency.
			for (int i = 0; i < tableColumns.Count; i += 1) {
				_columnIndecies.Add(tableColumns[i], i);
			}
		}
		
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			var id = tableColumn.Identifier;
			// Asks the table for a recycled view with this column's identifier; the cast expects
			// any view under that identifier to be a text field.
			var view = (NSTextField)tableView.MakeView(id, this);
			if (view == null) {
				// With no recycled view, a borderless, read-only label is created and tagged with
				// the column identifier so the table can reuse it for later rows.
				view = new NSTextField {
					Identifier = id,
					Bordered = false,
					Editable = false,
					Selectable = false,
					LineBreakMode = NSLineBreakMode.TruncatingTail,
					BackgroundColor = NSColor.Clear,
				};
			}
			// The row number selects the row array by position and the column map selects the
			// cell; a row with fewer strings than there are columns throws here.
			view.StringValue = _data.ElementAt((int)row)[_columnIndecies[tableColumn]];
			
			return view;
		}
		public override nint GetRowCount (NSTableView tableView)
		{
			// The enumerable is counted on every request, so the count reflects the data as it
			// stands when the table asks.
			return _data.Count();
		}
		
		public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Same lookup as GetViewForItem, returned as an NSString for value-based access.
			return new NSString(_data.ElementAt((int)row)[_columnIndecies[tableColumn]]);
		}
	}
	
	public abstract class DraggableView : NSView
	{
		public DraggableView(bool isPressable = true)
		{
			CursorActive = isPressable;
			
			// The cursor image is forced to 24 by 24 points before the cursor is built from it.
			var nsImage = AppDelegate.LoadImage(StringTable.CursorImageName());
			nsImage.Size = new CoreGraphics.CGSize(24, 24);
			
			_hoverCursor = new NSCursor(nsImage, new CoreGraphics.CGPoint(10, 5));
			MenuProvider = new AppMenu();
			Menu = ((MenuBase)MenuProvider).GetMenu();
		}
		#region Overrides
		public override bool MouseDownCanMoveWindow {
			get {
				// Returning false keeps presses in this view from moving the window, so drags
				// reach MouseDragged.
				return false;
			}
		}
		public override bool IsFlipped {
			get {
				// A flipped view puts the origin at the top left, with y growing downward.
				return true;
			} 
		}
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			// Each refresh removes the previous area before adding one for the new bounds, so only
			// one area from this method is registered at a time.
			if (_nsTrackingArea != null)
				RemoveTrackingArea(_nsTrackingArea);
			
			var nsTrackingArea = new NSTrackingArea(this.Bounds, 
			                                        NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited, 
			                                        this,
			                                        null);
			
			_nsTrackingArea = nsTrackingArea;
			AddTrackingArea(_nsTrackingArea);
		}
		public override void MouseEntered(NSEvent theEvent)
		{
			if (CursorActive) {
				// MouseEntered pushes the cursor and MouseExited pops it, so the two must stay
				// paired.
				_hoverCursor.Push();
			}
		}
		public override void MouseExited(NSEvent theEvent)
		{
			if (CursorActive) {
				_hoverCursor.Pop();
			}
		}
		public override void MouseDown(NSEvent theEvent)
		{
			if (CursorActive) {
				_isDragging = true;
				// Cursor rects are disabled during a drag so other views' rects cannot replace the
				// drag cursor when the pointer leaves this view; MouseUp re-enables them.
				Window.DisableCursorRects();
				_hoverCursor.Push();
			}
		}
		public override void MouseUp(NSEvent theEvent)
		{
			if (CursorActive) {
				_isDragging = false;
				Window.EnableCursorRects();
				_hoverCursor.Pop();
			}
		}
		public override void MouseDragged(NSEvent theEvent)
		{
			if (CursorActive && _isDragging) {
				// DeltaX is the horizontal move since the last drag event, truncated toward zero,
				// so a move of 2.7 reports 2 and a move of 0.4 reports 0.
				DragMoved((int)theEvent.DeltaX);
			}
		}
		#endregion
		NSCursor _hoverCursor;
		bool _isDragging;
		public event Action<int> DragMoved;
		
		NSTrackingArea _nsTrackingArea;
		
		bool _cursorActive;
		public bool CursorActive {
			get { return _cursorActive; }
			// When false, every mouse override skips both its cursor handling and its drag
			// handling.
			set { _cursorActive = value; }
		}
		
		AppMenu _menuProvider;
		public AppMenu MenuProvider {
			get { return _menuProvider; }
			private set { _menuProvider = value; }
		}
	}
}
