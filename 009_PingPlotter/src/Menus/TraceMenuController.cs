/*
 * Drives the host context menu for trace rows, built on HostMenuBase's menu and its selection
 * provider. The constructor creates the menu items and appends them to the base menu in display
 * order, with separators between groups. RefreshRootItem groups the selected rows by collector
 * state and route mode. It then sets each item's enabled state, title and visibility, using one
 * form for no selection, another for one and a count-formatted one for many. The hide flag set
 * through SetHideMenuItems is applied on every refresh.
 */
using System;
using System.Linq;
using Seldevel.Controller;
using App.Platform;
using AppShell;
using AppUi;

namespace Menus
{
    public class TraceMenuController : HostMenuBase
	{
		/// <summary>
		/// Each getter/setter pair below reads and writes one of these fields. For example,
		/// SetProModeItem fills routeItem, which GetHostActionsMenu returns, and GetMenuBar returns
		/// targetItem rather than the base menu.
		/// </summary>
		private AppKit.NSMenuItem targetItem;
		private AppKit.NSMenuItem lookupItem;
		private AppKit.NSMenuItem stoppedTrailItem;
		private AppKit.NSMenuItem runningTrailItem;
		private AppKit.NSMenuItem favoritesItem;
		private AppKit.NSMenuItem resolveItem;
		private AppKit.NSMenuItem inspectHopItem;
		private AppKit.NSMenuItem routeItem;
		/// <summary>
		/// Read through GetCopyAddressItem; RefreshRootItem copies it into targetItem's Hidden
		/// property.
		/// </summary>
		private bool hideTargetItem;

		public new AppKit.NSMenuItem GetMenuBar()
		{
			return this.targetItem;
		}

		protected new void SetRootItem(AppKit.NSMenuItem item)
		{
			this.targetItem = item;
		}

		public new AppKit.NSMenuItem GetRootItem()
		{
			return this.lookupItem;
		}

		protected new void SetCopyNameItem(AppKit.NSMenuItem item)
		{
			this.lookupItem = item;
		}

		public new AppKit.NSMenuItem GetRootMenu()
		{
			return this.stoppedTrailItem;
		}

		protected new void SetRenameHostItem(AppKit.NSMenuItem item)
		{
			this.stoppedTrailItem = item;
		}

		public new AppKit.NSMenuItem GetCopyNameItem()
		{
			return this.runningTrailItem;
		}

		protected new void SetResolveDnsItem(AppKit.NSMenuItem item)
		{
			this.runningTrailItem = item;
		}

		public new AppKit.NSMenuItem GetRenameHostItem()
		{
			return this.favoritesItem;
		}

		protected new void SetDiagnosticsItem(AppKit.NSMenuItem item)
		{
			this.favoritesItem = item;
		}

		public new AppKit.NSMenuItem GetResolveDnsItem()
		{
			return this.resolveItem;
		}

		protected new void SetCopyAddressItem(AppKit.NSMenuItem item)
		{
			this.resolveItem = item;
		}

		public new AppKit.NSMenuItem GetDiagnosticsItem()
		{
			return this.inspectHopItem;
		}

		protected new void SetToggleTraceItem(AppKit.NSMenuItem item)
		{
			this.inspectHopItem = item;
		}

		public new AppKit.NSMenuItem GetHostActionsMenu()
		{
			return this.routeItem;
		}

		protected new void SetProModeItem(AppKit.NSMenuItem item)
		{
			this.routeItem = item;
		}

		public new bool GetCopyAddressItem()
		{
			return this.hideTargetItem;
		}

		internal void SetHideMenuItems(bool hide)
		{
			this.hideTargetItem = hide;
		}

        public TraceMenuController(ItemListProvider collectorsDelegate, Events.HostRegistry context) : base(collectorsDelegate, context)
        {
            // BuildMenu runs first, then each item is stored with its setter and appended right
            // away using the getter that reads the same field, so the adding order is the order
            // shown.
            this.BuildMenu();
            this.SetRootItem(new AppKit.NSMenuItem(StringTable.GetString728()));
			base.GetMenuBar().AddItem(this.GetMenuBar());

			base.GetMenuBar().AddItem(AppKit.NSMenuItem.SeparatorItem);

            this.SetProModeItem(new AppKit.NSMenuItem(StringTable.GetString573()));
            base.GetMenuBar().AddItem(this.GetHostActionsMenu());

			base.GetMenuBar().AddItem(AppKit.NSMenuItem.SeparatorItem);

			this.SetCopyAddressItem(new AppKit.NSMenuItem(StringTable.GetString729()));
			base.GetMenuBar().AddItem(this.GetResolveDnsItem());

			base.GetMenuBar().AddItem(AppKit.NSMenuItem.SeparatorItem);

			this.SetCopyNameItem(new AppKit.NSMenuItem(StringTable.GetString730()));
			base.GetMenuBar().AddItem(this.GetRootItem());
			this.SetRenameHostItem(new AppKit.NSMenuItem(StringTable.GetString731()));
			base.GetMenuBar().AddItem(this.GetRootMenu());
			this.SetResolveDnsItem(new AppKit.NSMenuItem(StringTable.GetString732()));
			base.GetMenuBar().AddItem(this.GetCopyNameItem());
			this.SetDiagnosticsItem(new AppKit.NSMenuItem(LocalizationResources.Strings.PlayButtonMenuReset));
			base.GetMenuBar().AddItem(this.GetRenameHostItem());

			base.GetMenuBar().AddItem(AppKit.NSMenuItem.SeparatorItem);
			// These two items come from the base class and are added here without being stored in
			// this class's fields.
			base.GetMenuBar().AddItem(this.GetFinalHopItem());
			base.GetMenuBar().AddItem(this.GetFullRouteItem());

			this.SetToggleTraceItem(new AppKit.NSMenuItem(StringTable.GetString635()));
			base.GetMenuBar().AddItem(this.GetDiagnosticsItem());
		}

		public override void RefreshRootItem()
		{
            // The license is read once, before base.RefreshRootItem, and that single result is
            // used for every pro-mode check below.
            var isProMode = AppDelegate.CurrentLicense().IsProMode();

            base.RefreshRootItem();

            // selectedItems counts rows, while selectedCollectors removes duplicates. Two selected
            // rows sharing one collector give 2 and 1.
            var selectedItems = this.hostSelector.Invoke().Where(x => x.GetRowData()?.Collector != null).ToList();
            var selectedCollectors = this.hostSelector.Invoke().Select(x => x.GetRowData()?.Collector).Where(x => x != null).Distinct().ToList();

            var stoppedItems = selectedItems.Where(x => x.GetRowData().CollectorState == CollectorStatus.Paused).ToList();
            var runningItems = selectedItems.Where(x => x.GetRowData().CollectorState == CollectorStatus.Running).ToList();

			// Rows whose collector is neither paused nor running count in neither list. Two
			// running rows plus one in another state give a total of 2.
			var collectorTotal = stoppedItems.Count + runningItems.Count;

            // Every row in selectedItems is counted once by exactly one of these two, so their sum
            // equals selectedItems.Count.
            var shortTrailCount = selectedItems.Count(x => !x.GetRowData().Collector.IsTracingToFullRoute());
            var fullTrailCount = selectedItems.Count(x => x.GetRowData().Collector.IsTracingToFullRoute());

			// With nothing paused or running selected, the items are disabled and go back to the
			// titles they were built with.
			if (collectorTotal == 0)
			{
				this.GetHostActionsMenu().Enabled = false;
				this.GetHostActionsMenu().Title = StringTable.GetString573();

				this.GetRootItem().Enabled = false;
				this.GetRootItem().Title = StringTable.GetString730();

				this.GetToggleTraceItem().Enabled = false;
				this.GetToggleTraceItem().Title = StringTable.GetString298();

				this.GetMenuBar().Enabled = false;
				this.GetMenuBar().Title = StringTable.GetString728();
            }
            else if (collectorTotal == 1)
			{
                // Exactly one row is paused or running, but selectedItems may still hold other
                // rows; this takes the first row, which need not be that one.
                var item = selectedItems.FirstOrDefault();
				var isFullRoute = item.GetRowData().Collector.IsTracingToFullRoute();

				this.GetHostActionsMenu().Enabled = true;
				this.GetHostActionsMenu().Title = StringTable.GetString573();

                this.GetRootItem().Enabled = true;
                this.GetRootItem().Title = StringTable.GetString733() + item.GetRowData().AliasName;

				this.GetToggleTraceItem().Enabled = true;
				this.GetToggleTraceItem().Title = StringTable.GetString298();

				this.GetMenuBar().Enabled = true;
                this.GetMenuBar().Title = StringTable.GetString734() + item.GetRowData().AliasName + StringTable.GetString735();

				if (isProMode == true)
				{
					var setToShortLocalizedString = StringTable.GetString736();
					var setToFullLocalizedString = StringTable.GetString737();

					this.GetFinalHopItem().Title = setToShortLocalizedString;
					this.GetFullRouteItem().Title = setToFullLocalizedString;

					// A collector with a non-empty sentinel name gets neither route option;
					// otherwise exactly one is shown, the one that switches away from its current
					// mode.
					if (string.IsNullOrEmpty(item.GetRowData().Collector.GetSentinelName()) == true)
					{
						this.GetFinalHopItem().Hidden = !isFullRoute;
						this.GetFullRouteItem().Hidden = !this.GetFinalHopItem().Hidden;
					}
					else
					{
						this.GetFinalHopItem().Hidden = true;
						this.GetFullRouteItem().Hidden = true;
					}
				}
			}
			else
			{
				this.GetHostActionsMenu().Enabled = true;
				this.GetHostActionsMenu().Title = string.Format(StringTable.GetString738(), collectorTotal);

                this.GetRootItem().Enabled = true;
                this.GetRootItem().Title = string.Format(StringTable.GetString739(), collectorTotal);

				this.GetToggleTraceItem().Enabled = true;
				this.GetToggleTraceItem().Title = StringTable.GetString740();

				this.GetMenuBar().Enabled = true;
                this.GetMenuBar().Title = string.Format(StringTable.GetString741(), collectorTotal);
			}

			// This runs after every branch, so the hide flag wins over the enabled state set
			// above.
			this.GetMenuBar().Hidden = this.GetCopyAddressItem();

            // This block runs after the one above and overwrites the visibility of the final-hop
            // and full-route items set there. Its count is of distinct collectors, which can
            // differ from collectorTotal.
            if (selectedCollectors.Count == 0)
            {
				this.GetRenameHostItem().Enabled = false;
				this.GetRenameHostItem().Title = StringTable.GetString742();

                this.GetFinalHopItem().Hidden = this.GetFullRouteItem().Hidden = true;
            }
            else if (selectedCollectors.Count == 1)
			{
                var collector = selectedCollectors.FirstOrDefault();

				this.GetRenameHostItem().Enabled = true;
                this.GetRenameHostItem().Title = StringTable.GetString743() + (collector.TargetHost?.PreferredName ?? string.Empty);

				if (isProMode == true)
				{
					var item = selectedItems.FirstOrDefault();

					if (string.IsNullOrEmpty(item.GetRowData().Collector.GetSentinelName()) == true)
					{
						this.GetFinalHopItem().Hidden = !collector.IsTracingToFullRoute();
						this.GetFullRouteItem().Hidden = !this.GetFinalHopItem().Hidden;
					}
					else
					{
						this.GetFinalHopItem().Hidden = true;
						this.GetFullRouteItem().Hidden = true;
					}
				}
			}
			else
			{
				// Each title carries the number of rows it would change. With 2 rows on full route
				// and 1 on short, "set to short" shows 2 and "set to full" shows 1.
				var multipleSetToShortTitle = string.Format(StringTable.GetString744(), fullTrailCount);
                var multipleSetToFullTitle = string.Format(StringTable.GetString745(), shortTrailCount);

                this.GetRenameHostItem().Enabled = true;
				this.GetRenameHostItem().Title = string.Format(StringTable.GetString746(), selectedCollectors.Count);

				if (isProMode == true)
				{
					// Two or more distinct collectors imply at least two rows, so at least one of
					// these branches always applies.
					if (fullTrailCount > 0 && shortTrailCount > 0)
					{
                        this.GetFinalHopItem().Hidden = this.GetFullRouteItem().Hidden = false;

                        this.GetFinalHopItem().Title = multipleSetToShortTitle;
                        this.GetFullRouteItem().Title = multipleSetToFullTitle;
                    }
                    else if (fullTrailCount > 0)
					{
                        this.GetFullRouteItem().Hidden = true;
                        this.GetFinalHopItem().Hidden = false;

                        this.GetFinalHopItem().Title = multipleSetToShortTitle;
					}
					else if (shortTrailCount > 0)
					{
                        this.GetFinalHopItem().Hidden = true;
                        this.GetFullRouteItem().Hidden = false;

                        this.GetFullRouteItem().Title = multipleSetToFullTitle;
					}
				}
            }

			// Paused rows drive the item stored in stoppedTrailItem, returned by GetRootMenu. Its
			// title names the single row or formats the count.
			if (stoppedItems.Count == 0)
			{
				this.GetRootMenu().Enabled = false;
				this.GetRootMenu().Title = StringTable.GetString731();
			}
			else if (stoppedItems.Count == 1)
			{
				this.GetRootMenu().Enabled = true;
                this.GetRootMenu().Title = StringTable.GetString747() + stoppedItems[0].GetRowData().AliasName;
			}
			else
			{
				this.GetRootMenu().Enabled = true;
				this.GetRootMenu().Title = string.Format(StringTable.GetString748(), stoppedItems.Count);
			}

			// Running rows drive the item stored in runningTrailItem, returned by GetCopyNameItem,
			// in the same three cases.
			if (runningItems.Count == 0)
			{
				this.GetCopyNameItem().Enabled = false;
                this.GetCopyNameItem().Title = StringTable.GetString732();
			}
			else if (runningItems.Count == 1)
			{
                this.GetCopyNameItem().Enabled = true;
                this.GetCopyNameItem().Title = StringTable.CachedString749() + runningItems[0].GetRowData().AliasName;
			}
			else
			{
                this.GetCopyNameItem().Enabled = true;
                this.GetCopyNameItem().Title = string.Format(StringTable.CachedString750(), runningItems.Count);
			}
		}
	}
}
