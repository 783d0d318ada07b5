using AppKit;

namespace Ui
{
	/// <summary>
	/// A menu whose items a subclass lays out once, when the menu is first asked for.
	/// </summary>
	public abstract class MenuBase
	{
		private ActionMenuItem menu;

		public ActionMenuItem GetMenu()
		{
			if (menu == null)
			{
				menu = new ActionMenuItem(null, null);
				BuildItems();
			}
			return menu;
		}

		/// <summary>Adds the menu's items (AddItems).</summary>
		protected abstract void BuildItems();

		protected void AddItems(NSMenuItem[] items)
		{
			foreach (NSMenuItem item in items)
			{
				GetMenu().AddItem(item);
			}
		}

		/// <summary>Adds each entry's item; its other items go in the entry's submenu when it has one, else after it.</summary>
		protected void AddItems(MenuEntries[] entries)
		{
			foreach (MenuEntries entry in entries)
			{
				GetMenu().AddItem(entry.Item);
				NSMenu target = entry.Submenu ?? GetMenu();
				foreach (NSMenuItem item in entry.Items)
				{
					target.AddItem(item);
				}
				if (entry.Submenu != null)
				{
					entry.Item.Submenu = entry.Submenu;
				}
			}
		}
	}

	/// <summary>A menu item with the items that belong to it, in its own submenu or none.</summary>
	public class MenuEntries
	{
		public ActionMenuItem Submenu { get; }

		public NSMenuItem Item { get; }

		public NSMenuItem[] Items { get; }

		public MenuEntries(ActionMenuItem submenu, NSMenuItem item, NSMenuItem[] items)
		{
			Submenu = submenu;
			Item = item;
			Items = items;
		}
	}
}
