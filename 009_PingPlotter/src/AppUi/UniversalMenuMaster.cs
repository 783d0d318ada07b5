/*
 * Builds a submenu that adds the currently selected trace rows to a summary, rebuilding its
 * entries each time it opens. The constructor installs a MenuOpenDelegate whose MenuWillOpen calls
 * back into the menu. That callback rebuilds the item list from the ping server's summaries and
 * snapshots the rows from the ItemListProvider. Choosing an entry adds each row's collector and
 * host to that summary and then opens its window. The fixed first item instead creates a new
 * summary and fills it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Platform;
using AppShell;
using Ui;

namespace AppUi
{
    public class TraceSummaryMenu : AppKit.NSMenu
    {
        private AppKit.NSMenuItem allTargetsItem;

        /// <summary>
        /// The delegate lives in the menu's own Delegate property, and the getter casts it back, so
        /// anything that replaces Delegate with another type makes this getter throw.
        /// </summary>
        private MenuOpenDelegate MenuStrap { get => (MenuOpenDelegate)this.Delegate; set => this.Delegate = value; }

        private ItemListProvider CollectorsDelegate;

        public AppKit.NSMenuItem GetAllTargetsItem()
        {
            return this.allTargetsItem;
        }

        protected void SetAllTargetsItem(AppKit.NSMenuItem item)
        {
            this.allTargetsItem = item;
        }

        public TraceSummaryMenu(ItemListProvider collectorsDelegate)
        {
            this.CollectorsDelegate = collectorsDelegate;

            this.MenuStrap = new MenuOpenDelegate();
            this.MenuStrap.AddOpenedHandler(this.HandlerMenuWillOpen);

            // This item and its Activated handler are created once; every rebuild re-adds this
            // same instance, so its handler is never attached twice.
            this.SetAllTargetsItem(new AppKit.NSMenuItem(StringTable.GetString305()));
			this.GetAllTargetsItem().Activated += this.AddToAllTargetsMenuItemActivated;
            this.AddItem(this.GetAllTargetsItem());
        }

        private void HandlerMenuWillOpen()
        {
            try
            {
                this.LocalhandlerMenuWillOpen();
            }
            catch (Exception x)
            {
                ExceptionReporter.Current.ShowExceptionDialog(x);
            }
        }

        private void LocalhandlerMenuWillOpen()
        {
            var allSummaryDetails = AppDelegate.PingServer().GetAllSummaryDetails();

            // Clearing and refilling on every open keeps the list in step with summaries added or
            // removed since the last open.
            this.RemoveAllItems();
            this.AddItem(this.GetAllTargetsItem());
            this.AddItem(AppKit.NSMenuItem.SeparatorItem);

            // The rows are read now, at open time, and captured by each item's handler, so a
            // selection change made while the menu is open is not seen by those items.
            var collectorDetails = this.CollectorsDelegate.Invoke().Select(x => x.GetRowData()).Where(x => x != null).ToList();

			foreach (var summaryDetails in allSummaryDetails)
            {
                // The all-targets summary is left out, because the fixed first item already stands
                // for it.
                if (!summaryDetails.IsAllTargets)
                {
                    var summaryDataItem = new AppKit.NSMenuItem(summaryDetails.Name);
                    summaryDataItem.Activated += async (sender, e) => await this.AddToSummaryAsync(summaryDetails.UniqueID, collectorDetails);
                    this.AddItem(summaryDataItem);
                }
            }
        }

        private async Task AddToSummaryAsync(string summaryUniqueID, IEnumerable<Events.RouteHostEntry> connections)
        {
            try
            {
                // If one AddHostToSummary call throws, hosts added before it stay in the summary
                // and the window is not opened; with no connections, the window still opens.
                foreach (var connection in connections)
	            {
		            AppDelegate.PingServer().AddHostToSummary(summaryUniqueID, connection.Collector.CollectorID, connection.Host.HostID);
	            }

                await AppDelegate.OpenSummaryWindowAsync(summaryUniqueID, null);
            }
            catch (Exception x)
            {
                ExceptionReporter.Current.ShowExceptionDialog(x);
            }
        }

        /// <summary>
        /// Unlike the per-summary items, this handler reads the provider at click time. The
        /// try/catch matters because exceptions from an async void handler are not returned to any
        /// caller.
        /// </summary>
        private async void AddToAllTargetsMenuItemActivated(object sender, EventArgs e)
        {
            try
            {
                var connections = this.CollectorsDelegate.Invoke().Select(x => x.GetRowData()).Where(x => x != null).ToList();

                var playInfo = await AppDelegate.CreateSummaryAsync(null, null);

                await this.AddToSummaryAsync(playInfo.ViewModel.GetUniqueID(), connections);
            }
            catch (Exception x)
            {
                ExceptionReporter.Current.ShowExceptionDialog(x);
            }
        }
	}

    internal class MenuOpenDelegate : AppKit.NSMenuDelegate
    {
        private Action RecalculateMenu;

        public void AddOpenedHandler(Action recalculateMenu)
		{
            this.RecalculateMenu += recalculateMenu;
		}

        public void RemoveOpenedHandler(Action recalculateMenu)
        {
            this.RecalculateMenu -= recalculateMenu;
        }

        public override void MenuWillHighlightItem(AppKit.NSMenu menu, AppKit.NSMenuItem item)
        {

        }

		public override void MenuWillOpen(AppKit.NSMenu menu)
        {
            this.RecalculateMenu?.Invoke();
        }
    }
}
