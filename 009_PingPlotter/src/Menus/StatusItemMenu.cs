/*
 * Builds the status item's menu: close and hide-target commands, a separator, then the
 * discard-on-close and keep choices. Items are fields exposed through getters so
 * StatusItemController can set their check states. BuildItems adds them in that order.
 */
using AppKit;
using Foundation;
using AppShell;

namespace Menus {
	public class StatusItemMenu : Ui.MenuBase {

		private Ui.ActivatableMenuItem closeItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.AdHocButtonMenuClose);

		public Ui.ActivatableMenuItem CloseItem() {
			return closeItem;
		}
		private void SetCloseItem(Ui.ActivatableMenuItem value) {
			closeItem = value;
		}

		private Ui.ActivatableMenuItem hideTargetItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.AdHocButtonMenuHideTarget);

		public Ui.ActivatableMenuItem HideTargetItem() {
			return hideTargetItem;
		}
		private void SetHideTargetItem(Ui.ActivatableMenuItem value) {
			hideTargetItem = value;
		}

		private NSMenuItem separatorItem = NSMenuItem.SeparatorItem;

		public NSMenuItem SeparatorItem() {
			return separatorItem;
		}
		private void SetSeparatorItem(NSMenuItem value) {
			separatorItem = value;
		}

		private Ui.ActivatableMenuItem discardOnCloseItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.AdHocButtonMenuDiscardOnClose);

		public Ui.ActivatableMenuItem DiscardOnCloseItem() {
			return discardOnCloseItem;
		}
		private void SetDiscardOnCloseItem(Ui.ActivatableMenuItem value) {
			discardOnCloseItem = value;
		}

		private Ui.ActivatableMenuItem keepItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.AdHocButtonMenuKeep);

		public Ui.ActivatableMenuItem KeepItem() {
			return keepItem;
		}
		private void SetKeepItem(Ui.ActivatableMenuItem value) {
			keepItem = value;
		}

		public StatusItemMenu() {
			// Turns off automatic enabling, so items keep whatever enabled state is set on them
			// rather than having the menu validate them.
			base.GetMenu().AutoEnablesItems = false;
			// The hide-target item is shown only when the current license is in pro mode.
			this.HideTargetItem().Hidden = !AppDelegate.CurrentLicense().IsProMode();
		}

		/// <summary>
		/// This array order is the on-screen order. The separator splits the commands from the two
		/// mode choices, whose check marks ApplyMode sets as opposites.
		/// </summary>
		protected override void BuildItems() {
			this.AddItems(new NSMenuItem[] {
				this.CloseItem(),
				this.HideTargetItem(),
				this.SeparatorItem(),
				this.DiscardOnCloseItem(),
				this.KeepItem()
			});
		}
	}
}
