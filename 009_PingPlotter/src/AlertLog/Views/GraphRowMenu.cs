/*
 * Builds the context menu for a grid row from three entries: the host's preferred name with a
 * copy-name item, the host name with a copy-IP item, and a toggle that shows or hides the time
 * graph. BuildItems registers these items with MenuBase, and RefreshMenu retitles them for a
 * specific row. RefreshMenu must run before the menu is shown, so the titles and the stored row
 * match the clicked row. All items are field-initialized. Field initializers run before any base
 * constructor, so the items already exist whenever BuildItems runs.
 */
using AppKit;
using Controls;
using Ui;
using LocalizationResources;
using PingPlotter.Mac;

namespace AlertLog.Views
{
    using Strings = LocalizationResources.Strings;
    public class GraphRowMenu : MenuBase
    {
        /// <summary>
        /// Set by RefreshMenu and read through GetRowView, so item handlers can find the row the
        /// menu was opened for.
        /// </summary>
        private GridRowView rowView;
        private ActivatableMenuItem primaryItem = new ActivatableMenuItem();

        public ActivatableMenuItem GetPrimaryItem() => primaryItem;

        /// <summary>
        /// Starts with null arguments. Whatever it performs must come from the menu infrastructure,
        /// because nothing here configures it.
        /// </summary>
        private ActionMenuItem primaryAction = new ActionMenuItem(null, null);

        public ActionMenuItem GetPrimaryAction() => primaryAction;

        private ActivatableMenuItem primaryCopyItem = new ActivatableMenuItem(Strings.TraceGraphRowMenuClipboardCopyName);

        public ActivatableMenuItem GetPrimaryCopyItem() => primaryCopyItem;

        private ActivatableMenuItem secondaryItem = new ActivatableMenuItem();

        public ActivatableMenuItem GetSecondaryItem() => secondaryItem;

        private ActionMenuItem secondaryAction = new ActionMenuItem(null, null);

        public ActionMenuItem GetSecondaryAction() => secondaryAction;

        private ActivatableMenuItem secondaryCopyItem = new ActivatableMenuItem(Strings.TraceGraphRowMenuClipboardCopyIP);

        public ActivatableMenuItem GetSecondaryCopyItem() => secondaryCopyItem;

        private ActivatableMenuItem showGraphItem = new ActivatableMenuItem(Strings.TraceGraphRowMenuShowTimeGraph);

        public ActivatableMenuItem GetShowGraphItem() => showGraphItem;

        protected override void BuildItems()
        {
            // Each MenuEntries pairs an action, a visible item and its child items. The graph
            // toggle has no action and an empty child array.
            this.AddItems(new MenuEntries[] {
                new MenuEntries(this.GetPrimaryAction(), this.GetPrimaryItem(), new NSMenuItem[] { this.GetPrimaryCopyItem() }),
                new MenuEntries(this.GetSecondaryAction(), this.GetSecondaryItem(), new NSMenuItem[] { this.GetSecondaryCopyItem() }),
                new MenuEntries(null, this.GetShowGraphItem(), new NSMenuItem[0])
            });
        }

        public GridRowView GetRowView() => rowView;

        private void SetRowView(GridRowView row) => rowView = row;

        public void RefreshMenu(GridRowView row, bool graphVisible, bool canShowGraph)
        {
            // The toggle reads "hide" while the graph is visible and "show" otherwise.
            GetShowGraphItem().Title = graphVisible ? Strings.TraceGraphRowMenuHideTimeGraph : Strings.TraceGraphRowMenuShowTimeGraph;
            SetRowView(row);
            // Expects the row to already hold data. GetRowData() returns null until UpdateRow has
            // run, and dereferencing it would then throw.
            GetPrimaryItem().Title = row.GetRowData().Host.PreferredName;
            GetSecondaryItem().Title = row.GetRowData().HostName;
            // When canShowGraph is false the toggle is hidden, not just disabled.
            GetShowGraphItem().Hidden = !canShowGraph;
        }
    }
}
