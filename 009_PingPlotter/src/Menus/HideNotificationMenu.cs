using AppKit;
using LocalizationResources;
using Ui;

namespace Menus
{
	using Strings = LocalizationResources.Strings;
	/// <summary>Represents the hide notification dropdown menu.</summary>
	public class HideNotificationMenu : MenuBase
	{
		/// <summary>The hide notification menu item.</summary>
		private ActivatableMenuItem hideItem = new ActivatableMenuItem(Strings.MaintenanceMenuHideNotification);

		/// <summary>Initializes a new instance of the <see cref="HideNotificationMenu" /> class.</summary>
		public HideNotificationMenu()
		{
			// With auto-enabling off, AppKit no longer validates these items against the responder
			// chain, so they keep whatever enabled state they are given.
			base.GetMenu().AutoEnablesItems = false;
		}

		/// <summary>Gets the MenuItem</summary>
		public ActivatableMenuItem HideItem()
		{
			return hideItem;
		}

		/// <summary>Sets the MenuItem</summary>
		private void SetHideItem(ActivatableMenuItem value)
		{
			hideItem = value;
		}

		/// <summary>Fills the menu with the correct menu entries.</summary>
		protected override void BuildItems()
		{
			// The same instance HideItem() returns is added, so Activated handlers attached to it
			// fire from this menu.
			NSMenuItem[] menuItems = new ActivatableMenuItem[]
			{
				HideItem()
			};

			AddItems(menuItems);
		}
	}
}
