/*
 * Builds a menu with one activatable item titled from the string table; BuildItems passes that
 * single item to AddItems.
 */
using AppKit;
using App.Platform;
using Ui;

namespace Menus
{
	public class AppMenu : MenuBase
	{
		ActivatableMenuItem _itemMenu = new ActivatableMenuItem(StringTable.GetString587());
		public ActivatableMenuItem ItemMenu {
			get { return _itemMenu; }
			private set { _itemMenu = value; }
		}
		
		public AppMenu()
		{
		}
		
		protected override void BuildItems()
		{
			NSMenuItem[] items = new ActivatableMenuItem[] { ItemMenu };
			AddItems(items);
		}
	}
}
