/*
 * Builds a context menu for the host rows a grid reports as selected, and runs its commands on
 * those rows. The constructor only stores the row provider and host registry, so a subclass must
 * call BuildMenu to create the items, which sit in private fields behind paired getters and
 * protected setters. Each handler reads the selection again when it fires and passes the work to
 * the first row's collector, to every row's collector, to the host registry or to the clipboard.
 * Before the menu opens, two refresh methods retitle and enable items to match the current
 * selection.
 */
using AppKit;
using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationResources;
using a;
using App.Platform;
using AppShell;
using Controls;
using E;
using Ui;

namespace AppUi
{
    using Strings = LocalizationResources.Strings;
    public abstract class HostMenuBase
    {
        private ActionMenuItem menuBar;
        private NSMenuItem rootItem;
        private NSMenu rootMenu;
        private NSMenuItem copyNameItem;
        private NSMenuItem renameHostItem;
        private NSMenuItem resolveDnsItem;
        private NSMenuItem diagnosticsItem;
        private NSMenu hostActionsMenu;
        private NSMenuItem copyAddressItem;
        private NSMenuItem toggleTraceItem;
        /// <summary>
        /// This item, its submenu and the two traceroute items are created only when the license is
        /// in Pro mode, so outside Pro mode they stay null.
        /// </summary>
        private NSMenuItem proModeItem;
        private TraceSummaryMenu proSubmenu;
        private NSMenuItem finalHopItem;
        private NSMenuItem fullRouteItem;

        /// <summary>
        /// Invoked each time the selection is needed, so every handler sees the rows selected when
        /// it fires, not when the menu was built.
        /// </summary>
        protected readonly ItemListProvider hostSelector;

        protected readonly Events.HostRegistry hostCommands;

        public ActionMenuItem GetMenuBar() { return menuBar; }
        protected void SetMenuBar(ActionMenuItem value) { menuBar = value; }

        public NSMenuItem GetRootItem() { return rootItem; }
        protected void SetRootItem(NSMenuItem value) { rootItem = value; }

        public NSMenu GetRootMenu() { return rootMenu; }
        protected void SetRootMenu(NSMenu value) { rootMenu = value; }

        public NSMenuItem GetCopyNameItem() { return copyNameItem; }
        protected void SetCopyNameItem(NSMenuItem value) { copyNameItem = value; }

        public NSMenuItem GetRenameHostItem() { return renameHostItem; }
        protected void SetRenameHostItem(NSMenuItem value) { renameHostItem = value; }

        public NSMenuItem GetResolveDnsItem() { return resolveDnsItem; }
        protected void SetResolveDnsItem(NSMenuItem value) { resolveDnsItem = value; }

        public NSMenuItem GetDiagnosticsItem() { return diagnosticsItem; }
        protected void SetDiagnosticsItem(NSMenuItem value) { diagnosticsItem = value; }

        public NSMenu GetHostActionsMenu() { return hostActionsMenu; }
        protected void SetHostActionsMenu(NSMenu value) { hostActionsMenu = value; }

        public NSMenuItem GetCopyAddressItem() { return copyAddressItem; }
        protected void SetCopyAddressItem(NSMenuItem value) { copyAddressItem = value; }

        public NSMenuItem GetToggleTraceItem() { return toggleTraceItem; }
        protected void SetToggleTraceItem(NSMenuItem value) { toggleTraceItem = value; }

        public NSMenuItem App() { return proModeItem; }
        protected void SetProModeItem(NSMenuItem value) { proModeItem = value; }

        public TraceSummaryMenu GetProSubmenu() { return proSubmenu; }
        protected void SetProSubmenu(TraceSummaryMenu value) { proSubmenu = value; }

        public NSMenuItem GetFinalHopItem() { return finalHopItem; }
        protected void SetFinalHopItem(NSMenuItem value) { finalHopItem = value; }

        public NSMenuItem GetFullRouteItem() { return fullRouteItem; }
        protected void SetFullRouteItem(NSMenuItem value) { fullRouteItem = value; }

        /// <summary>
        /// Returns the first selected row, or null when nothing is selected.
        /// </summary>
        public GridRowView GetSelectedHost()
        {
            return hostSelector.Invoke().FirstOrDefault();
        }

        public HostMenuBase(ItemListProvider getRows, Events.HostRegistry commands)
        {
            hostSelector = getRows;
            hostCommands = commands;
        }

        /// <summary>
        /// Must run before the menu is shown, because the refresh methods and handlers use the
        /// items it creates. The per-host commands go into the root item's submenu, while the
        /// toggle, Pro mode and traceroute items sit directly on the menu bar between separators.
        /// </summary>
        protected void BuildMenu()
        {
            SetMenuBar(new ActionMenuItem(null, null));

            //	Host name

            SetRootItem(new NSMenuItem());

			var submenu = new NSMenu();

            SetRootMenu(submenu);

            // The root item's title starts empty and is filled in by RefreshRootItem before each
            // opening.
            GetRootItem().Submenu = submenu;

            GetMenuBar().AddItem(GetRootItem());

            //	Copy address

            SetCopyAddressItem(new NSMenuItem(StringTable.CopyAddressMenuTitle()));

            GetCopyAddressItem().Activated += CopyAddressMenuItem_Activated;

            GetRootMenu().AddItem(GetCopyAddressItem());

            //	Copy name

            SetCopyNameItem(new NSMenuItem(StringTable.CopyNameMenuTitle()));

            GetCopyNameItem().Activated += CopyNameMenuItem_Activated;

            GetRootMenu().AddItem(GetCopyNameItem());

            //  Rename host

            SetRenameHostItem(new NSMenuItem(Strings.HostRenameMenu));

            GetRenameHostItem().Activated += RenameHostName;

            GetRootMenu().AddItem(GetRenameHostItem());

            //  Custom Columns
            var customColumnNames = AppDelegate.SettingsStore().GetCustomColumnNames();

			// Adds one item per configured custom column name, or none when the list is empty.
			// Each item's title is the prefix, then the name, then the ellipsis suffix.
			for (var customColumnNameIndex = 0; customColumnNameIndex < customColumnNames.Length; customColumnNameIndex++)
            {
                var customColumnName = customColumnNames[customColumnNameIndex];

				var renamesMenuItem = new NSMenuItem(StringTable.CustomValueMenuPrefix() + customColumnName + StringTable.EllipsisSuffix());

				// The column name is declared inside the loop body, so each local handler captures
				// its own copy and edits its own column rather than the last name in the list.
				void renamesMenuItemHandler(object sender, EventArgs e)
				{
					HostCustomFieldChange(customColumnName);
				}
				renamesMenuItem.Activated += renamesMenuItemHandler;

                GetRootMenu().AddItem(renamesMenuItem);
			}

			//	DNS

			SetResolveDnsItem(new NSMenuItem(StringTable.ResolveDnsMenuTitle()));

			GetResolveDnsItem().Activated += ResolveHostName;

			GetRootMenu().AddItem(GetResolveDnsItem());

            //  It's helpful to have something separating one menu from the next.
            GetMenuBar().AddItem(NSMenuItem.SeparatorItem);

            //	Start or stop tracing

            SetToggleTraceItem(new NSMenuItem(StringTable.ToggleTraceMenuTitle()));

            GetToggleTraceItem().Activated += ToggleTraceMenuItem_Activated;

            GetMenuBar().AddItem(GetToggleTraceItem());

            //  Another separator between menu groups.
            GetMenuBar().AddItem(NSMenuItem.SeparatorItem);

            // Pro mode is checked once at build time, so a later license change does not add or
            // remove these items.
            if (AppDelegate.CurrentLicense().IsProMode())
            {
                SetProModeItem(new NSMenuItem(StringTable.ProModeMenuTitle()));

                var summaryMenu = new TraceSummaryMenu(hostSelector);

                SetProSubmenu(summaryMenu);

                App().Submenu = summaryMenu;

                GetMenuBar().AddItem(App());

                GetMenuBar().AddItem(NSMenuItem.SeparatorItem);

                SetFinalHopItem(new NSMenuItem(Strings.TraceGraphRowMenuTraceFinalHopOnly));
                GetFinalHopItem().Activated += HandleTracerouteMenuItemActivated;

                SetFullRouteItem(new NSMenuItem(Strings.TraceGraphRowMenuTraceFullRoute));
                GetFullRouteItem().Activated += HandleTracerouteMenuItemActivated;

                GetMenuBar().AddItem(GetFinalHopItem());
                GetMenuBar().AddItem(GetFullRouteItem());
            }

            //	Done configuring menu.

            GetMenuBar().AddWillOpen(RefreshRootItem);

            // Both refresh methods set Enabled on the toggle item, so whichever runs later decides
            // its final state.
            GetMenuBar().AddWillOpen(RefreshToggleItem);
        }

        /// <summary>
        /// With a selected row, sets the root title to the host's preferred name and enables the
        /// toggle. With no selection, it blanks the title and disables the toggle. Subclasses
        /// extend it to refresh further items.
        /// </summary>
        public virtual void RefreshRootItem()
        {
			var row = GetSelectedHost();

			if (row != null)
			{
				GetRootItem().Title = row.GetRowData().Host.PreferredName;

                //	Configure properties based on status.
                GetToggleTraceItem().Enabled = true;
			}
			else
			{
                //  No current host.
				GetRootItem().Title = string.Empty;

                GetToggleTraceItem().Enabled = false;
			}
		}

        /// <summary>
        /// Keeps the selected rows that have a collector and a non-empty host, then uses the first
        /// row's Visible flag to pick stop or start wording, singular for one row and plural for
        /// more. For example, three rows with the first visible give the plural stop title.
        /// </summary>
        public virtual void RefreshToggleItem()
        {
			var availableRows = hostSelector.Invoke().Where(r => r?.GetRowData()?.Collector != null && !r.GetRowData().Host.IsEmpty()).ToList();
			
            // With no usable rows the item is disabled and keeps its previous title.
            if (availableRows.Count == 0)
			{
                GetToggleTraceItem().Enabled = false;
				return;
			}

            GetToggleTraceItem().Enabled = true;

			var lastlyTracing = availableRows.FirstOrDefault()?.GetRowData()?.Visible ?? false;

			if (lastlyTracing == true)
			{
				if (availableRows.Count == 1)
				{
					GetToggleTraceItem().Title = StringTable.StopTracingOneHostTitle();
				}
                else
				{
					GetToggleTraceItem().Title = StringTable.StopTracingHostsTitle();
				}
                
			}
            else
			{
				if (availableRows.Count == 1)
				{
					GetToggleTraceItem().Title = StringTable.StartTracingOneHostTitle();
				}
                else
				{
					GetToggleTraceItem().Title = StringTable.StartTracingHostsTitle();
				}
                
			}
		}

        /// <summary>
        /// Applies one direction to every selected row with a collector, chosen from the first row.
        /// If that row is visible, every host is hidden. Otherwise a tracker is requested for each
        /// host with its collector's ID, so a mixed selection follows the first row.
        /// </summary>
        void ToggleTraceMenuItem_Activated(object sender, EventArgs e)
		{
            var availableRows = hostSelector.Invoke().Where(r => r?.GetRowData()?.Collector != null);

            if (availableRows.Any())
            {
                var startTracing = true;

                // Comparing with true treats null as not visible, so the default is to start.
                if (availableRows.FirstOrDefault()?.GetRowData()?.Visible == true)
                {
                    startTracing = false;
                }

                foreach (var row in availableRows)
                {
                    if (startTracing)
                    {
                        hostCommands.GetTracker(row.GetRowData().Host, row.GetRowData().Collector.CollectorID);
                    }
                    else
                    {
                        hostCommands.Find(row.GetRowData().Host)?.Hide();
                    }
                }
            }
		}

        void CopyAddressMenuItem_Activated(object sender, EventArgs e)
		{
			var row = hostSelector.Invoke().FirstOrDefault();

            if (row != null)
            {   
                PasteboardHelper.CopyToClipboard(row.GetRowData().HostName);
            }
		}

        void CopyNameMenuItem_Activated(object sender, EventArgs e)
        {
			var row = hostSelector.Invoke().FirstOrDefault();

			if (row != null)
			{
				PasteboardHelper.CopyToClipboard(row.GetRowData().Host.PreferredName);
			}
        }

        /// <summary>
        /// Acts only when the first row has a collector, which then re-resolves that host by its
        /// HostID.
        /// </summary>
        void ResolveHostName(object sender, EventArgs e)
        {
            var row = hostSelector.Invoke().FirstOrDefault();

            if (row?.GetRowData()?.Collector != null)
            {
                row.GetRowData().Collector.ReResolveDnsName(row.GetRowData().Host.HostID);
            }
		}

		/// <summary>
		/// The prompt is prefilled with the preferred name, and the collector renames the host only
		/// when the prompt is confirmed.
		/// </summary>
		async void RenameHostName(object sender, EventArgs e)
        {
            var row = hostSelector.Invoke().FirstOrDefault();

            if (row?.GetRowData()?.Collector != null)
            {
                var fields = await PromptView.ShowPromptAsync(StringTable.GetString727(), StringTable.GetString712(), StringTable.CancelButtonTitle(), null, row?.GetRowData()?.Host.PreferredName);

                if (fields.GetConfirmed())
                {
                    row.GetRowData().Collector.RenameHost(row.GetRowData().Host.HostID, fields.GetText());
                }
            }
        }


		/// <summary>
		/// The prompt is titled with the column name and prefilled with the collector's current
		/// value. A confirmed entry is written back under the same host ID and column.
		/// </summary>
		async void HostCustomFieldChange(string customColumnName)
        {
            try
            {
			    var row = hostSelector.Invoke().FirstOrDefault();

			    if (row?.GetRowData()?.Collector != null && row?.GetRowData()?.Host != null)
                {
                    // Reading the ID once before the await gives the read and the write the same
                    // key.
                    var hostId = row.GetRowData().Host.HostID;

                    var fields = await PromptView.ShowPromptAsync(StringTable.CustomValueMenuPrefix() + customColumnName, StringTable.GetString712(), StringTable.CancelButtonTitle(), null, row.GetRowData().Collector.GetCustomValue(hostId, customColumnName));

                    if (fields.GetConfirmed())
                    {
                        row.GetRowData().Collector.SetCustomValue(hostId, customColumnName, fields.GetText());
                    }
			    }
            }
            catch (Exception ex)
            {
		        // Because the method is async void, an exception cannot reach the menu event that
		        // started it, so it is shown in a dialog here.
		        ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

		/// <summary>
		/// Serves both traceroute items and tells them apart by whether the lowercased title
		/// contains the final-hop keyword. It then switches every selected row with a collector,
		/// passing true for full route and false for final hop, plus a UTC-stamped comment naming
		/// the choice.
		/// </summary>
		void HandleTracerouteMenuItemActivated(object sender, EventArgs e)
        {
		    try
            {
                if (sender is NSMenuItem item)
                {
					var toFinalHop = item.Title.ToLowerInvariant().Contains(StringTable.FinalHopKeyword());
                    
					IEnumerable<GridRowView> availableRows = hostSelector.Invoke().Where(r => r?.GetRowData()?.Collector != null);

                    var reason = toFinalHop ? Strings.ManualTraceFinalHopComment : Strings.ManualTraceFullRouteComment;

				    foreach (var row in availableRows)
                    {
				        row.GetRowData().Collector.AdjustRoute(!toFinalHop, new IcmpSockets.Comment(DateTime.UtcNow, reason));
                    }
                }
            }
            catch (Exception ex)
            {
		        ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }
	}
}
