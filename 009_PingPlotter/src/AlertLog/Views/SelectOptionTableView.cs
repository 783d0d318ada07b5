/*
 * Table behind the option popover. It lays out two columns according to the sentinel flag and gets
 * its cells from OptionTableSource, which holds the item list and calls the table's CreateCell for
 * each cell. In a plain list each label is split at its first space into a right-aligned first
 * column and a text column. In a sentinel list the label fills the first column, and enabled rows
 * get a hover button in the second. Row selection raises rowSelected from SelectRows, and button
 * activation raises rowClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using AlertLog.Views;
using App.Platform;
using Controls;
using Ui;
using PingPlotter.Mac;

namespace AlertLog.Views
{
	public class OptionTable : AppKit.NSTableView
	{
		private event System.Action<int> rowSelected;
		public void AddRowSelected(System.Action<int> handler) => rowSelected += handler;
		public void RemoveRowSelected(System.Action<int> handler) => rowSelected -= handler;

		private event System.Action<int> rowClicked;
		public void AddRowClicked(System.Action<int> handler) => rowClicked += handler;
		public void RemoveRowClicked(System.Action<int> handler) => rowClicked -= handler;

		/// <summary>
		/// Used for RowHeight, for GetContentHeight and for the hover button's height, so these
		/// three stay in step.
		/// </summary>
		private const float DefaultRowHeight = 20f;
		private System.Collections.Generic.IList<NamedOption> options;
		private NSTableColumn firstColumn;
		private NSTableColumn secondColumn;
		private bool sentinelList;

		private OptionTableSource GetSource() => (OptionTableSource)Source;
		private void SetSource(OptionTableSource value) => Source = value;

		private bool IsSentinelList() => sentinelList;
		private void SetSentinelList(bool value) => sentinelList = value;

		public OptionTable(System.Collections.Generic.IList<NamedOption> items, bool isSentinelList = false)
		{
			options = items;
			SetSentinelList(isSentinelList);

			// In a plain list the first column is fixed at 35 points and the second takes the
			// remaining width. In a sentinel list the first column takes the width and the second
			// is fixed at 20.
			if (!IsSentinelList())
			{
				firstColumn = new NSTableColumn(StringTable.GetString452());
				firstColumn.ResizingMask = NSTableColumnResizing.None;
				firstColumn.Width = 35;
				AddColumn(firstColumn);

				secondColumn = new NSTableColumn(StringTable.GetString453());
				secondColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
				AddColumn(secondColumn);

				ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.LastColumnOnly;
			}
			else
			{
				firstColumn = new NSTableColumn(StringTable.GetString452());
				firstColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
				AddColumn(firstColumn);

				secondColumn = new NSTableColumn(StringTable.GetString453());
				secondColumn.ResizingMask = NSTableColumnResizing.None;
				secondColumn.Width = 20;
				AddColumn(secondColumn);

				ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.FirstColumnOnly;
			}

			// With no spacing, each row is exactly RowHeight tall, so GetContentHeight's rows × 20
			// matches what is drawn.
			IntercellSpacing = new CoreGraphics.CGSize(0, 0);
			SetSource(new OptionTableSource(items, CreateCell));

			BackgroundColor = NSColor.WindowBackground;
			RowHeight = DefaultRowHeight;
		}

		/// <summary>
		/// Both lists must be replaced: the source's list sets the row count and this table's list
		/// supplies the labels in CreateCell, so a mismatch would index past the end or show stale
		/// text.
		/// </summary>
		public void UpdateItems(System.Collections.Generic.IList<NamedOption> items)
		{
			options = items;
			GetSource().SetItems(items);
			ReloadData();
		}

		private NSView CreateCell(AppKit.NSTableView tableView, AppKit.NSTableColumn column, System.nint row)
		{
			try
			{
				StyledTextView cell = new StyledTextView(StringTable.M());
				// Clicking the text selects the row without extending the selection, which goes
				// through SelectRows and raises rowSelected.
				cell.AddGestureRecognizer(new NSClickGestureRecognizer(() => { SelectRow(row, false); }));
				cell.Frame = new CGRect(0, 0, column.Width, 0);
				cell.TextContainerInset = new CGSize(-3, 5);
				cell.TextColor = NSColor.Text;

				NSMutableParagraphStyle nSMutableParagraphStyle = new NSMutableParagraphStyle();
				nSMutableParagraphStyle.MinimumLineHeight = nSMutableParagraphStyle.MaximumLineHeight = 17;
				cell.DefaultParagraphStyle = nSMutableParagraphStyle;

				if (!IsSentinelList())
				{
					// Splits into at most two parts at the first space. For example, "10 minutes"
					// becomes "10" and "minutes", and "Never" stays one part.
					string[] array = options[(int)row].Label.Split(new char[]
					{
						' '
					}, 2);

					string text = string.Empty;
					// A label of one word leaves the first column empty and puts the word in the
					// second.
					if (column == firstColumn && array.Length > 1)
					{
						text = array[0];
						cell.Alignment = NSTextAlignment.Right;
					}
					else if (column == secondColumn)
					{
						text = array[(array.Length == 1) ? 0 : 1];
					}
					cell.Value = text + Environment.NewLine;

					return cell;
				}

				// Sentinel layout from here on.
				NamedOption option = options[(int)row];
				if (column == firstColumn)
				{
					cell.Value = option.Label + Environment.NewLine;
					cell.Alignment = NSTextAlignment.Center;

					return cell;
				}
				else if (option.Enabled)
				{
					DeleteHoverButton deleteHoverButton = new DeleteHoverButton()
					{
						Frame = new CGRect(0, 0, column.Width, DefaultRowHeight),
						Alignment = NSTextAlignment.Left,
					};
					// The row is captured when the cell is made, so the controller looks up the
					// label at that index when the button is activated.
					deleteHoverButton.Activated += (sender, args) => rowClicked?.Invoke((int)row);
					deleteHoverButton.HoverForegroundColor = NSColor.Red;
					deleteHoverButton.HoverBackgroundColor = NSColor.Clear;
					deleteHoverButton.Hidden = false;
					deleteHoverButton.WantsLayer = true;
					return deleteHoverButton;
				}
				// Disabled rows get an empty placeholder in the button column.
				return new NSView { Frame = new CGRect(0, 0, 0, DefaultRowHeight) };
			}
			catch (Exception ex)
			{
				// The error is shown to the user and then rethrown, so the table still sees the
				// failure.
				ExceptionReporter.Current.ShowExceptionDialog(ex);
				throw;
			}
		}

		public delegate NSView CellFactory(AppKit.NSTableView tableView, AppKit.NSTableColumn column, System.nint row);

		public void OnRowIndexChanged(nint row)
		{
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
		}

		/// <summary>
		/// Only the first selected index is reported. An empty selection raises nothing after the
		/// base call.
		/// </summary>
		public override void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
		{
			base.SelectRows(indexes, byExtendingSelection);
			if (indexes.Count == 0)
				return;
			int index = (int)indexes.ToArray()[0];
			rowSelected?.Invoke(index);
		}

		public System.nfloat GetContentHeight()
		{
			// For example, 4 rows give 4 × 20 = 80 points.
			return (System.nfloat)((float)RowCount * DefaultRowHeight);
		}
	}

	/// <summary>
	/// Gives the row count from its own item list and passes cell creation to the factory it was
	/// given.
	/// </summary>
	public class OptionTableSource : NSTableViewSource
	{
		private System.Collections.Generic.IList<NamedOption> items;
		private OptionTable.CellFactory cellFactory;

		public OptionTableSource(IList<NamedOption> options, OptionTable.CellFactory factory)
		{
			items = options;
			cellFactory = factory;
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return (nint)items.Count;
		}

		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return cellFactory(tableView, tableColumn, row);
		}

		public void SetItems(IList<NamedOption> options)
		{
			items = options;
		}
	}
}
