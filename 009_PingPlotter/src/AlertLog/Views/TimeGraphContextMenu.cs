/*
 * Defines the context menu for a time graph. Every entry is a field created at construction,
 * exposed by a getter, with a private setter. The constructor disables the timestamp entry and
 * hides the pan entry. BuildItems places all entries in one fixed order, and SetTimestamp rewrites
 * the title of the first entry. Field initializers run before the base constructor, so every item
 * already exists even if MenuBase calls BuildItems while it is being constructed.
 */
using AppKit;

namespace AlertLog.Views
{
    public class TimeGraphContextMenu : Ui.MenuBase
    {
        /// <summary>
        /// This item is disabled in the constructor, so it only displays the time set by
        /// SetTimestamp and cannot be chosen.
        /// </summary>
        private Ui.ActivatableMenuItem _timestampItem = new Ui.ActivatableMenuItem();
        public Ui.ActivatableMenuItem GetTimestampItem()
        {
            return _timestampItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetTimestampItem(Ui.ActivatableMenuItem i)
        {
            _timestampItem = i;
        }

        /// <summary>
        /// Each read of NSMenuItem.SeparatorItem creates a new separator. That is why each
        /// separator slot gets its own field: one NSMenuItem instance cannot appear at several
        /// positions in a menu.
        /// </summary>
        private NSMenuItem _separatorItem1 = NSMenuItem.SeparatorItem;
        public NSMenuItem GetSeparatorItem1()
        {
            return _separatorItem1;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeparatorItem1(NSMenuItem i)
        {
            _separatorItem1 = i;
        }

        private NSMenuItem _separatorItem2 = NSMenuItem.SeparatorItem;
        public NSMenuItem GetSeparatorItem2()
        {
            return _separatorItem2;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeparatorItem2(NSMenuItem i)
        {
            _separatorItem2 = i;
        }

        private Ui.ActivatableMenuItem _hideGraphItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.TimeGraphContextMenuHideGraph);
        public Ui.ActivatableMenuItem GetHideGraphItem()
        {
            return _hideGraphItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetHideGraphItem(Ui.ActivatableMenuItem i)
        {
            _hideGraphItem = i;
        }

        private NSMenuItem _separatorItem3 = NSMenuItem.SeparatorItem;
        public NSMenuItem GetSeparatorItem3()
        {
            return _separatorItem3;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeparatorItem3(NSMenuItem i)
        {
            _separatorItem3 = i;
        }

        private Ui.ActivatableMenuItem _resetFocusItem = new Ui.ActivatableMenuItem(LocalizationResources.Strings.TimeGraphContextMenuResetFocus);
        public Ui.ActivatableMenuItem GetResetFocusItem()
        {
            return _resetFocusItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetResetFocusItem(Ui.ActivatableMenuItem i)
        {
            _resetFocusItem = i;
        }

        private NSMenuItem _separatorItem4 = NSMenuItem.SeparatorItem;
        public NSMenuItem GetSeparatorItem4()
        {
            return _separatorItem4;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeparatorItem4(NSMenuItem i)
        {
            _separatorItem4 = i;
        }

        private Ui.ActivatableMenuItem _zoomItem = new Ui.ActivatableMenuItem(App.Platform.StringTable.GetString570());
        public Ui.ActivatableMenuItem GetZoomItem()
        {
            return _zoomItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetZoomItem(Ui.ActivatableMenuItem i)
        {
            _zoomItem = i;
        }

        /// <summary>
        /// The pan item is hidden rather than left out. It keeps its slot between zoom and reset
        /// zoom and can be shown by clearing Hidden on this item.
        /// </summary>
        private Ui.ActivatableMenuItem _panItem = new Ui.ActivatableMenuItem(App.Platform.StringTable.GetString571());
        public Ui.ActivatableMenuItem GetPanItem()
        {
            return _panItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetPanItem(Ui.ActivatableMenuItem i)
        {
            _panItem = i;
        }

        private Ui.ActivatableMenuItem _resetZoomItem = new Ui.ActivatableMenuItem(App.Platform.StringTable.GetString572());
        public Ui.ActivatableMenuItem GetResetZoomItem()
        {
            return _resetZoomItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetResetZoomItem(Ui.ActivatableMenuItem i)
        {
            _resetZoomItem = i;
        }

        private NSMenuItem _separatorItem5 = NSMenuItem.SeparatorItem;
        public NSMenuItem GetSeparatorItem5()
        {
            return _separatorItem5;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSeparatorItem5(NSMenuItem i)
        {
            _separatorItem5 = i;
        }

        private Ui.ActivatableMenuItem _exportItem = new Ui.ActivatableMenuItem(App.Platform.StringTable.GetString573());
        public Ui.ActivatableMenuItem GetExportItem()
        {
            return _exportItem;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetExportItem(Ui.ActivatableMenuItem i)
        {
            _exportItem = i;
        }

        /// <summary>
        /// The flags are set on the items themselves, so they hold no matter when BuildItems adds
        /// the items to the menu.
        /// </summary>
        public TimeGraphContextMenu()
        {
            GetTimestampItem().Enabled = false;
            GetPanItem().Hidden = true;
        }

        /// <summary>
        /// The order of this array is the order on screen. Adding, removing or moving an item means
        /// editing both its field and this list.
        /// </summary>
        protected override void BuildItems()
        {
            AddItems(new NSMenuItem[] { GetTimestampItem(), GetSeparatorItem1(), GetSeparatorItem2(), GetHideGraphItem(), GetSeparatorItem3(), GetResetFocusItem(), GetSeparatorItem4(), GetZoomItem(), GetPanItem(), GetResetZoomItem(), GetSeparatorItem5(), GetExportItem() });
        }

        /// <summary>
        /// The date is formatted with a pattern taken from the string table. The result only
        /// updates the title of the disabled first item.
        /// </summary>
        public void SetTimestamp(System.DateTime i)
        {
            GetTimestampItem().Title = i.ToString(App.Platform.StringTable.GetString569());
        }
    }
}
