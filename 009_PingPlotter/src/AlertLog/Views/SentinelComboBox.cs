/*
 * Combo box for choosing a sentinel, with a leading "none" entry at index 0 whose ID is -1. The
 * constructor builds ComboItems whose index equals their position, and ComboRowSource serves their
 * names. When the selection changes, the item at SelectedIndex gives SelectedId, and the sentinel
 * with that ID becomes the selected sentinel, or null if none has it.
 */
using System;
using AppKit;
using Foundation;
using AlertLog.Views;
using App.Platform;
using Seldevel.Controller;
using System.Linq;
using System.Collections.Generic;

namespace AlertLog.Views
{
	/// <summary>
	/// Index equals the item's position in the list, which is how IsSelectedItem matches
	/// SelectedIndex.
	/// </summary>
	public class ComboItem
	{
		private string name;
		public string GetName() => name;
		public void SetName(string value) => name = value;

		private long id;
		public long GetId() => id;
		public void SetId(long value) => id = value;

		private bool online;
		public bool IsOnline() => online;
		public void SetOnline(bool value) => online = value;

		private int index;
		public int GetIndex() => index;
		public void SetIndex(int value) => index = value;

		public ComboItem(int index) { SetIndex(index); }
	}

	public class SentinelComboBox : NSComboBox
	{
		/// <summary>
		/// Stays at 0 until the first selection change.
		/// </summary>
		public long SelectedId;
		private System.Collections.Generic.IEnumerable<IClientSentinelInfo> sentinels;
		private readonly System.Collections.Generic.List<ComboItem> items;
		private IClientSentinelInfo selectedSentinel;

		private ComboRowSource GetRowSource() => (ComboRowSource)DataSource;
		private void SetRowSource(ComboRowSource value) => DataSource = value;

		public SentinelComboBox(System.Collections.Generic.IEnumerable<IClientSentinelInfo> sentinelInfos)
		{
			BezelStyle = NSTextFieldBezelStyle.Rounded;

			sentinels = (System.Collections.Generic.IEnumerable<IClientSentinelInfo>)sentinelInfos.ToList<IClientSentinelInfo>();
			items = new System.Collections.Generic.List<ComboItem>();

			// Sentinel items start at 1 because position 0 holds the "none" entry.
			int num = 1;
			ComboItem noneItem = new ComboItem(0);
			noneItem.SetId(-1L);
			noneItem.SetName(StringTable.aQ());
			noneItem.SetOnline(false);
			items.Add(noneItem);

			foreach (IClientSentinelInfo current in sentinelInfos)
			{
				ComboItem item = new ComboItem(num);
				item.SetId(current.ID);
				item.SetName(current.Name);
				item.SetOnline(current.IsOnline);
				// Offline sentinels get a suffix on their displayed name, and IndexOfItem must
				// match that suffixed name.
				if (!item.IsOnline())
				{
					item.SetName(item.GetName() + StringTable.GetString454());
				}
				items.Add(item);
				num++;
			}

			base.SelectionChanged += new EventHandler(OnSelectionChanged);

			// The combo box reads its entries from ComboRowSource rather than from its own item
			// list.
			UsesDataSource = true;
			SetRowSource(new ComboRowSource(items));
		}

		private void FindSelectedSentinel()
		{
			try
			{
				// First throws when no sentinel has SelectedId, for example -1 for "none", and
				// that case becomes null.
				selectedSentinel = sentinels.First<IClientSentinelInfo>(IsSelectedSentinel);
			}
			catch
			{
				selectedSentinel = null;
			}
		}

		public IClientSentinelInfo GetSelectedSentinel()
		{
			return selectedSentinel;
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			ComboItem item = items.Find(new Predicate<ComboItem>(IsSelectedItem));
			// If no item matches SelectedIndex, for example -1 with nothing selected, the ID falls
			// back to the "none" entry's -1.
			SelectedId = (item ?? items[0]).GetId();
			FindSelectedSentinel();
		}

		private bool IsSelectedItem(ComboItem item)
		{
			return (nint)item.GetIndex() == this.SelectedIndex;
		}

		private bool IsSelectedSentinel(IClientSentinelInfo sentinel)
		{
			return sentinel.ID == SelectedId;
		}
	}

	public class ComboRowSource : NSComboBoxDataSource
	{
		private readonly System.Collections.Generic.List<ComboItem> items;

		public ComboRowSource(System.Collections.Generic.List<ComboItem> comboItems)
		{
			items = comboItems;
		}

		public override nint ItemCount(NSComboBox comboBox)
		{
			return (nint)items.Count;
		}

		public override nint IndexOfItem(NSComboBox comboBox, string value)
		{
			// Matches by displayed name, so duplicate names resolve to the first one and an
			// unknown name gives -1.
			return (nint)items.FindIndex((ComboItem item) => item.GetName() == value);
		}

		public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
		{
			// A negative index returns the fallback string instead of reading the list.
			if (index < (nint)0)
			{
				return new NSString(StringTable.M());
			}
			return new NSString(items[(int)index].GetName() ?? StringTable.M());
		}
	}
}
