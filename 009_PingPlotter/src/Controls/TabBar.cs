/*
 * Provides a read-only text view and a hover-highlighted list of label rows, each with a delete
 * button. ReadOnlyTextView2 rebuilds its text storage through AttributedTextBuilder on every Value
 * assignment, and reapplies its text and background colors after each rebuild and after each
 * appearance change. SelectionListView keeps its SelectableTableRow objects in one list and serves
 * them to ListRowSource through three callbacks, so that list is where the table gets its rows,
 * counts and cells. Mouse tracking moves SelectedIndex, a highlight kept apart from the table's
 * own selection, and the table's selection raises SelectionChanged. Deleting a row raises
 * RowRemoved with that row's label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Platform;
using AppKit;
using AppUi;
using CoreGraphics;
using Foundation;

namespace Controls
{
	public class ReadOnlyTextView2 : NSTextView
	{
		/// <summary>
		/// An empty attribute set is handed to the builder for every value, so formatting comes
		/// only from the builder and its truncating line break.
		/// </summary>
		NSMutableDictionary _defaultTextAttributes = new NSMutableDictionary();
		public ReadOnlyTextView2( string s = "" )
		{
			Editable = false;
			Selectable = false;
			// Assigning Value here runs the overridden setter below, which builds the attributed
			// text.
			Value = s;
			TextContainer.TextView.TextColor = NSColor.Text;
			TextContainer.TextView.BackgroundColor = NSColor.Clear;
			DefaultParagraphStyle = new NSMutableParagraphStyle{
				LineBreakMode = NSLineBreakMode.TruncatingTail,
			};
			VerticallyResizable = false;
			// The frame is fitted after the text and paragraph style are set, so it matches the
			// final content.
			ViewExtensions.FitFrameToText(this);
		}
		
		public override string Value {
			get {
				return base.Value;
			}
			set {
				((NSMutableAttributedString)TextStorage).SetString(HtmlFormatter(value));
				TextContainer.TextView.TextColor = NSColor.Text;
				TextContainer.TextView.BackgroundColor = NSColor.Clear;
			}
		}
		
		public override void ViewDidChangeEffectiveAppearance()
		{
			// The colors are set again so the text follows the new appearance.
			TextContainer.TextView.TextColor = NSColor.Text;
			TextContainer.TextView.BackgroundColor = NSColor.Clear;
			
			base.ViewDidChangeEffectiveAppearance ();
		}
		
		NSMutableAttributedString HtmlFormatter(string s) {
			return new AttributedTextBuilder(s, _defaultTextAttributes).WithLineBreakMode(NSLineBreakMode.TruncatingTail).Build();
		}
	}
	
	public class SelectionListView : NSTableView
	{
		public const float DefaultRowHeight = 20f;
		public const float TrailingColumnWidth = 35f;
		List<SelectableTableRow> _nsViews = new List<SelectableTableRow>();
		/// <summary>
		/// -1 means no row is highlighted; writes go through SelectedIndex so the row highlights
		/// stay in step with this value.
		/// </summary>
		int _selectedIndex = -1;
		
		/// <summary>
		/// The label column and the fixed-width delete-button column; GetViewForItem tells them
		/// apart by reference.
		/// </summary>
		NSTableColumn _tbmcNsTableColumn, _tbmNsTableColumn;
		ListRowSource TabBarSource {
			get { return (ListRowSource)Source; }
			set { Source = value; }
		}
		
		NSTrackingArea _nsTrackingArea;
		
		public event MessageHandler SelectionChanged;
		public event MessageHandler RowRemoved;
		
		void OnSourceSelectionChanged()
		{
			// Reads the table's own selection, not the hover highlight; when nothing is selected
			// no event is raised.
			if (SelectedRow >= 0) {
				SelectionChanged?.Invoke(_nsViews[(int)SelectedRow].GetLabelText());
			}
		}
		
		public IReadOnlyList<SelectableTableRow> Rows {
			get { return _nsViews.AsReadOnly(); }
		}
		
		public void SetLabels (IList<string> recordNames)
		{
			// Rows are trimmed from the end and new ones appended, so existing row objects are
			// kept and only their labels change.
			while (_nsViews.Count > recordNames.Count) {
				_nsViews.RemoveAt(_nsViews.Count - 1);
			}
			while ( _nsViews.Count < recordNames.Count ) {
				var record = new SelectableTableRow(StringTable.NewRowLabel());
				// Each handler captures its own row, so removal works by object even after other
				// rows shift. The hover index is saved and restored around the reload, and
				// RowRemoved gets the row's label.
				record.GetDeleteButton().Activated += (sender, e) => 
				{
					var currentRow = SelectedIndex;
					_nsViews.Remove(record);
					ReloadData();
					RowRemoved?.Invoke(record.GetLabelText());
					SelectedIndex = currentRow;
				};
				_nsViews.Add(record);
			}
			// Labels are assigned by position: with three rows and names [a, b], the last row is
			// dropped and the other two are labelled a and b.
			for (int i = 0; i < recordNames.Count; i++) {
				_nsViews[i].SetLabelText(recordNames[i]);
			}
			ReloadData();
		}
		
		public SelectionListView()
		{
			IntercellSpacing = new CGSize(0, 0);
			RowHeight = DefaultRowHeight;
			
			_tbmcNsTableColumn = new NSTableColumn(StringTable.LabelColumnId());
			AddColumn(_tbmcNsTableColumn);
			_tbmNsTableColumn = new NSTableColumn(StringTable.ButtonColumnId());
			AddColumn(_tbmNsTableColumn);
			
			HeaderView = null;
			
			_nsTrackingArea = MakeTrackingArea();
			
			AddTrackingArea(_nsTrackingArea);
			
			// These callbacks are how the source reaches _nsViews for every row view, count and
			// cell.
			TabBarSource = new ListRowSource(GetRowView, GetRowCount, GetViewForItem);
			TabBarSource.SelectionChanged += OnSourceSelectionChanged;
		}
		
		public override void Layout()
		{
			_tbmNsTableColumn.Width = TrailingColumnWidth;
			// The label column takes the width left over; a 200-point-wide table gives it 165
			// points and the button column 35.
			_tbmcNsTableColumn.Width = Bounds.Width - TrailingColumnWidth;
			base.Layout();
		}
		
		NSView GetViewForItem(NSTableColumn column, nint row)
		{
			var tmpRow = _nsViews[(int)row];
			// The label column gets the row's text view and any other column gets its delete
			// button.
			if (column == _tbmcNsTableColumn) {
				return tmpRow.GetTextView();
			} else {
				return tmpRow.GetDeleteButton();
			}
		}
		
		NSTrackingArea MakeTrackingArea()
		{
			var nsTrackingArea = new NSTrackingArea(Bounds, 
			                                        NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved, 
			                                        this,
			                                        null);
			return nsTrackingArea;
		}
		
		public override void UpdateTrackingAreas()
		{
			// Replaces the tracking area with one built for the current bounds.
			RemoveTrackingArea(_nsTrackingArea);
			_nsTrackingArea = MakeTrackingArea();
			AddTrackingArea(_nsTrackingArea);
		}
		
		public int SelectedIndex {
			get { return _selectedIndex; }
			set {
				_selectedIndex = value;
				// Only the row whose index equals the value is highlighted; -1 or an out-of-range
				// value leaves every row plain.
				for (int i = 0; i < _nsViews.Count; i++) {
					_nsViews[i].SetHighlighted(i == value);
				}
			}
		}
		
		public override void MouseMoved(NSEvent theEvent)
		{
			CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
			// GetRow returns -1 when the point lies below the last row, which clears every
			// highlight.
			nint row = GetRow (p);
			SelectedIndex = (int)row;
			
			base.MouseMoved(theEvent);
		}
		public override void MouseEntered(NSEvent theEvent)
		{
			CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
			nint row = GetRow (p);
			SelectedIndex = (int)row;
			
			base.MouseEntered(theEvent);
		}
		public override void MouseExited(NSEvent theEvent)
		{
			// Exit events can arrive while the pointer is still inside, so the highlight is
			// cleared only when the point lies outside the bounds.
			CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
			//This seems like a hack, but seems to be the only "fix" for this issue
			//https://forums.developer.apple.com/thread/11469
			if (p.X < 0 || p.Y < 0 ||
			    p.X > Bounds.Width || p.Y > Bounds.Height) {
				SelectedIndex = -1;
			}
			base.MouseExited(theEvent);
		}
		
		NSTableRowView GetRowView (nint row)
		{
			return _nsViews[(int)row];
		}
		
		nint GetRowCount ()
		{
			return _nsViews.Count;
		}
	}
	class ListRowSource : NSTableViewSource
	{
		Func<nint, NSTableRowView> _nsViews;
		Func<nint> _getRowCount;
		Func<NSTableColumn, nint, NSView> _getViewForItem;
		
		public ListRowSource (Func<nint, NSTableRowView> getRowView, 
		                      Func<nint> getRowCount, 
		                      Func<NSTableColumn, nint, NSView> getViewForItem)
		{
			_nsViews = getRowView;
			_getRowCount = getRowCount;
			_getViewForItem = getViewForItem;
		}
		
		public override NSTableRowView GetRowView (NSTableView tableView, nint row)
		{
			return _nsViews(row);
		}
		
		public override nint GetRowCount (NSTableView tableView)
		{
			return _getRowCount();
		}
		
		public override nfloat GetRowHeight (NSTableView tableView, nint row)
		{
			// Every row uses the same constant that the constructor assigns to RowHeight.
			return SelectionListView.DefaultRowHeight;
		}
		
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return _getViewForItem(tableColumn, row);
		}
		
		public event Action SelectionChanged;
		
		public override void SelectionDidChange (Foundation.NSNotification notification)
		{
			// Forwards the table's selection notification to SelectionListView, which reads
			// SelectedRow.
			SelectionChanged?.Invoke();
		}
	}
}
