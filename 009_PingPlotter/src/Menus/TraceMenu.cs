/*
 * Specializes the host menu so that, in Pro mode, only the traceroute item that switches away from
 * the collector's current mode is shown, and only when exactly one selected host is the trace
 * target.
 */
using System.Collections.Generic;
using System.Linq;
using a;
using AppShell;
using AppUi;
using Controls;

namespace Menus
{
    public class TraceMenu : HostMenuBase
    {
        public TraceMenu(ItemListProvider getRows, Events.HostRegistry commands) : base(getRows, commands)
        {
            BuildMenu();

            if (AppDelegate.CurrentLicense().IsProMode())
            {
                base.GetMenuBar().AddItem(GetFinalHopItem());
                base.GetMenuBar().AddItem(GetFullRouteItem());
            }
        }

        public override void RefreshRootItem()
        {
            base.RefreshRootItem();

            // Outside Pro mode these items were never created, so there is nothing to show or
            // hide.
            if (GetFinalHopItem() == null && GetFullRouteItem() == null)
            {
                return;
            }

            var hostLookupShow = GetMenuBar();

            // A full-route collector gives false, so the final-hop item shows and the full-route
            // item hides, and a final-hop collector gives the reverse. With no eligible row the
            // value is null, Item1 is false, and both items are hidden.
            bool? hideFinalHop = !hostLookupShow.Item2?.GetRowData()?.Collector?.IsTracingToFullRoute();

            GetFinalHopItem().Hidden = hideFinalHop ?? !hostLookupShow.Item1;
            GetFullRouteItem().Hidden = !GetFinalHopItem().Hidden || !hostLookupShow.Item1;
        }

        /// <summary>
        /// Hides the base getter behind an (eligible, row) pair. Code that needs the real menu,
        /// including the base class, calls the base getter.
        /// </summary>
        public new (bool, GridRowView) GetMenuBar()
        {
            if (AppDelegate.CurrentLicense().IsProMode() == false)
            {
                return (false, null);
            }

            IReadOnlyList<GridRowView> graphRows = hostSelector.Invoke();

            if (graphRows?.Count > 1)
            {
                //  These menu items only apply to a single host.
                return (false, null);
            }

            var graphRow = graphRows?.FirstOrDefault();

            if (graphRow == null)
            {
                return (false, null);
            }

            //  Only the host that is the trace target itself gets these menu items.
            if (!graphRow.GetRowData().Host.HostID.Equals(graphRow.GetRowData().Collector.GetTargetHost().HostID))
            {
                return (false, null);
            }

            return (true, graphRow);
        }
	}
}
