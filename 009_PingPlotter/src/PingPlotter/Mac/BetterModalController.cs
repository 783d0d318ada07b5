using System;
using System.Collections.Generic;
using System.Reflection;
using AppKit;
using Foundation;
using AppShell;
using AlertLog.Views;

namespace PingPlotter.Mac
{
    /// <summary>
    /// Wraps an NSWindow as an app-managed modal. Every shown instance stays in openInstances until
    /// its window closes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class BetterModalController : IDisposable
    {
        protected NSWindow window;

        /// <summary>
        /// Gets or sets the current instance. This variable serves as a mark that a modal window is open and currently requiring user
        /// interaction to send with
        /// </summary>
        /// <value>The current instance.</value>
        protected abstract BetterModalController CurrentInstance { get; set; }

        /// <summary>
        /// Whether this window is closed
        /// </summary>
        /// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Gets or sets the date shown. This variable is used as a timeout for auto-closing the information window.
        /// </summary>
        /// <value>The date shown.</value>
        protected DateTime DateShown { get; private set; }

        /// <summary>
        /// Closes any open modal window.
        /// </summary>
        public static void CloseAll()
        {
            // Progress depends on Window_WillClose removing each instance, because ForceClose
            // itself never touches the list.
            while (openInstances.Count > 0)
            {
                openInstances[0].ForceClose();
            }
        }

        /// <summary>
        /// Whether modality is enforced for this window
        /// Should any window have modality enforced, it means that
        /// no action on the SelvoDor menu bar itself can take place
        /// this is because SelvoDor assumes a modal window will always cap its lifetime
        /// </summary>
        /// <value><c>true</c> if modality enforced; otherwise, <c>false</c>.</value>
        protected virtual bool ModalityEnforced
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets whether any modal window is enforcing modality.
        /// </summary>
        /// <value><c>true</c> if this instance is modality enforced; otherwise, <c>false</c>.</value>
        public static bool IsModalityEnforced
        {
            get
            {
                // Scans from the newest window to the oldest and stops at the first that enforces
                // modality.
                for (var i = openInstances.Count - 1; i >= 0; i--)
                {
                    if (openInstances[i].ModalityEnforced)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Forces sorting order of all modal windows
        /// </summary>
        public static void EnforceOrdering()
        {
            BetterModalController last = null;
            // Walks from the newest window to the oldest. The newest is ordered front, and each
            // older one is placed directly below the next newer one, so the stacking follows the
            // opening order.
            for (var i = openInstances.Count - 1; i >= 0; i--)
            {
                if (last == null)
                {
                    openInstances[i].window.OrderFront(AppDelegate.Instance());
                }
                else
                {
                    openInstances[i].window.OrderWindow(NSWindowOrderingMode.Below, openInstances[i + 1].window.WindowNumber);
                }
                last = openInstances[i];
            }
        }

        /// <summary>
        /// The current instances of all open modal windows
        /// </summary>
        private static List<BetterModalController> openInstances = new List<BetterModalController>();

        /// <summary>
        /// Creates a new instance, with a given NSWindow attached
        /// </summary>
        /// <param name="window">Window.</param>
        public BetterModalController(NSWindow window)
        {
            this.window = window;
            // This only governs the close button. ForceClose calls Close, which does not consult
            // it.
            window.WindowShouldClose = WindowShouldClose;
            window.WillClose += Window_WillClose;
        }

        /// <summary>
        /// Gets called if the user presses the window's close button. Overrides cannot prevent closing
        /// </summary>
        /// <returns><c>true</c> if this instance should close; otherwise, <c>false</c>.</returns>
        /// <param name="sender">Sender.</param>
        protected virtual bool WindowShouldClose(NSObject sender)
        {
            return CanClose;
        }

        /// <summary>
        /// Whether the user may close the window now
        /// </summary>
        protected virtual bool CanClose
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Shows the modal window, closing the last one if open
        /// </summary>
        public virtual void Show()
        {
            // Each CurrentInstance slot holds one window. The previous one is closed first, and
            // its WillClose clears the slot before it is reassigned here.
            if (CurrentInstance != null)
            {
                CurrentInstance.ForceClose();
            }
            CurrentInstance = this;
            openInstances.Add(this);
            WindowPlacement.CenterWindow(window);
            window.MakeKeyAndOrderFront(window);
            // Recorded in UTC, so any timeout check must compare it against DateTime.UtcNow.
            DateShown = DateTime.UtcNow;
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            // Removed from the list first so CloseAll makes progress. Closed then runs before
            // Dispose.
            openInstances.Remove(this);
            CurrentInstance = null;
            IsClosed = true;
            Closed();
            Dispose();
        }

        /// <summary>
        /// Invoked when the window has closed
        /// </summary>
        public virtual void Closed()
        {

        }

        /// <summary>
        /// Closes the window without gratuity
        /// </summary>
        public void ForceClose()
        {
            window.Close();
        }

        /// <summary>
        /// .NET disposing
        /// </summary>
        public virtual void Dispose()
        {

        }
    }
}
