/*
 * Holds the five-entry menu behind a segmented button: reset, a separator, new target, a
 * separator, and close. The items are fields so that callers can reach them through the getters to
 * enable or hide them.
 */
using AppKit;
using Ui;

namespace AlertLog.Views
{
	public class SegmentMenu : MenuBase
	{
		/// <summary>
		/// Field initializers run before the base constructor, so these items already exist if
		/// BuildItems is reached during base construction.
		/// </summary>
		private ActivatableMenuItem resetItem = new ActivatableMenuItem(LocalizationResources.Strings.PlayButtonMenuReset);
		private NSMenuItem resetSeparator = NSMenuItem.SeparatorItem;
		private ActivatableMenuItem newTargetItem = new ActivatableMenuItem(LocalizationResources.Strings.PlayButtonMenuNewTarget);
		private NSMenuItem newTargetSeparator = NSMenuItem.SeparatorItem;
		private ActivatableMenuItem closeItem = new ActivatableMenuItem(LocalizationResources.Strings.AdHocButtonMenuClose);

		public ActivatableMenuItem GetResetItem()
		{
			return this.resetItem;
		}

		public NSMenuItem GetResetSeparator()
		{
			return this.resetSeparator;
		}

		public ActivatableMenuItem GetNewTargetItem()
		{
			return this.newTargetItem;
		}

		public NSMenuItem GetNewTargetSeparator()
		{
			return this.newTargetSeparator;
		}

		public ActivatableMenuItem GetCloseItem()
		{
			return this.closeItem;
		}

		public SegmentMenu()
		{
			// With auto-enabling off, AppKit keeps each item's Enabled value as code sets it, and
			// all three actions start disabled.
			base.GetMenu().AutoEnablesItems = false;
			this.GetResetItem().Enabled = false;
			this.GetNewTargetItem().Enabled = false;
			this.GetCloseItem().Enabled = false;
		}

		protected override void BuildItems()
		{
			this.AddItems(new NSMenuItem[]
			{
				this.GetResetItem(),
				this.GetResetSeparator(),
				this.GetNewTargetItem(),
				this.GetNewTargetSeparator(),
				this.GetCloseItem()
			});
		}
	}
}
