/*
 * Hosts a page view for alerts and keeps its list of host/session targets in step with the
 * sessions the caller passes in. Targets come from the selected sessions when there are any.
 * Otherwise, in a single-target grid, the last session is used, and in every other case the list
 * is emptied. Updates are ignored while the view is away from its initial page. The page reloads
 * only when a page is loaded and the set of targets really differs from before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Platform;
using AppKit;
using CoreGraphics;
using Menus;
using Seldevel.Alerts;
using Seldevel.Model;

namespace AppUi
{
    public class AlertViewController : NSViewController
    {
        public const int ViewHeight = 365;

        private GridType _GridType;

        [System.Reflection.Obfuscation(Exclude = true)]
        public new ScreenView View
        {
            get { return (ScreenView)base.View; }
            set { base.View = value; }
        }

        public AlertViewController(GridType gridType)
        {
            _GridType = gridType;
        }

        public override void LoadView()
        {
            View = new ScreenView();

            View.InitialPageName = StringTable.GetString422();
        }

        public void ClearAlerts()
        {
            View.LoadPage(null, null);
        }

        public void UpdateAlerts(IEnumerable<Events.RouteHostEntry> sessions, IEnumerable<Events.RouteHostEntry> selectedSessions)
        {
            if (null == View.AlertTargets)
            {
                View.AlertTargets = new List<AlertTarget>();
            }

            // Off the initial page the target list is left untouched, so navigating elsewhere does
            // not replace it.
            if (!View.IsInitialPage())
            {
                return;
            }

            // Snapshot of the current ID pairs, taken before the list is replaced, so HasChanged
            // can compare old against new.
            List<AlertTarget> oldTargets = View.AlertTargets.Select(e => new AlertTarget()
            {
                HostID = e.HostID,
                SessionID = e.SessionID
            }).ToList();

            if (null != selectedSessions && selectedSessions.Any())
            {
                View.AlertTargets = selectedSessions.Select(e => new AlertTarget()
                {
                    HostID = e.Host.HostID,
                    SessionID = e.Collector.SessionID
                }).ToList();
            }
            else if (_GridType == GridType.SingleTarget)
            {
                // Only the last session counts here: for sessions A, B, C with nothing selected,
                // the single target becomes C's host and session IDs.
                Events.RouteHostEntry session = sessions?.LastOrDefault();

                if (null != session)
                {
                    View.AlertTargets = new List<AlertTarget>()
                    {
                        new AlertTarget()
                        {
                            HostID = session.Host.HostID,
                            SessionID = session.Collector.SessionID
                        }
                    };
                }
                else
                {
                    View.AlertTargets = new List<AlertTarget>();
                }
            }
            else
            {
                View.AlertTargets = new List<AlertTarget>();
            }

            // A null PageName means nothing is loaded yet, so there is nothing to reload.
            if (null != View.PageName)
            {
                if (HasChanged(oldTargets))
                {
                    View.Reload();
                }
            }
        }

        /// <summary>
        /// Treats targets as (HostID, SessionID) pairs. It reports a change on a count mismatch, or
        /// when any old pair is absent from the current list. Example: old {(1,5)} against new
        /// {(1,6)} has equal counts, but (1,5) is not found, so it returns true.
        /// </summary>
        private bool HasChanged(List<AlertTarget> oldTargets)
        {
            IEnumerable<AlertTarget> currentTargets = View.AlertTargets;

            if (currentTargets.Count() != oldTargets.Count)
            {
                return true;
            }

            foreach (AlertTarget oldTarget in oldTargets)
            {
                if (!currentTargets.Any(e => e.HostID == oldTarget.HostID && e.SessionID == oldTarget.SessionID))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
