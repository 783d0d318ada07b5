/*
 * Wraps an AppKit button so callers can subscribe to focus loss, focus gain and clicks. Each one
 * is a multicast delegate that is combined and removed under an instance lock. Focus is tracked by
 * overriding the first-responder calls, and clicks come from the Activated event that the
 * constructor hooks. The delegate type passed to AddActivatedHandler picks the list:
 * ContextHandler<IControlHost> registers for focus loss and ContextHandler<FocusButton> for
 * clicks, while AddClosedHandler registers for focus gain.
 */
using System;
using AppKit;

namespace Menus
{
    public class FocusButton : NSButton, Ui.IControlHost
    {
        private Ui.ContextHandler<Ui.IControlHost> lostFocusHandler;
        private Ui.ContextHandler<Ui.IControlHost> gotFocusHandler;
        /// <summary>
        /// Raised from Activated, with the button itself as the argument.
        /// </summary>
        private Ui.ContextHandler<FocusButton> clickedHandler;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(Ui.ContextHandler<Ui.IControlHost> handler) { lostFocusHandler = (Ui.ContextHandler<Ui.IControlHost>)Delegate.Combine(lostFocusHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(Ui.ContextHandler<Ui.IControlHost> handler) { lostFocusHandler = (Ui.ContextHandler<Ui.IControlHost>)Delegate.Remove(lostFocusHandler, handler); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClosedHandler(Ui.ContextHandler<Ui.IControlHost> handler) { gotFocusHandler = (Ui.ContextHandler<Ui.IControlHost>)Delegate.Combine(gotFocusHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClosedHandler(Ui.ContextHandler<Ui.IControlHost> handler) { gotFocusHandler = (Ui.ContextHandler<Ui.IControlHost>)Delegate.Remove(gotFocusHandler, handler); }

        public NSControl GetControl() => this;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(Ui.ContextHandler<FocusButton> handler) { clickedHandler = (Ui.ContextHandler<FocusButton>)Delegate.Combine(clickedHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(Ui.ContextHandler<FocusButton> handler) { clickedHandler = (Ui.ContextHandler<FocusButton>)Delegate.Remove(clickedHandler, handler); }

        public FocusButton()
        {
            BezelStyle = NSBezelStyle.RegularSquare;
            // This subscription lives as long as the button, because nothing removes it.
            Activated += OnActivated;
        }

        private void OnActivated(object sender, EventArgs e) => clickedHandler?.Invoke(this);

        /// <summary>
        /// Subscribers run before the base call and whatever it returns, so they are told of focus
        /// loss even if the responder change is refused.
        /// </summary>
        public override bool ResignFirstResponder()
        {
            lostFocusHandler?.Invoke(this);
            return base.ResignFirstResponder();
        }

        /// <summary>
        /// Focus gain uses the same order: handlers run before the base call decides.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            gotFocusHandler?.Invoke(this);
            return base.BecomeFirstResponder();
        }
    }
}
