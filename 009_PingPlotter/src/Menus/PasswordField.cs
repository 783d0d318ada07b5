/*
 * Wraps an AppKit secure text field so callers can subscribe to focus loss, focus gain and text
 * changes while typed characters stay masked. Each one is a multicast delegate that is combined
 * and removed under an instance lock, and it is raised only when not null. Unlike
 * EditableTextField, focus comes from the first-responder overrides rather than from editing
 * events, and the field is always a single scrolling line. The delegate type given to
 * AddActivatedHandler decides the list: ContextHandler<IControlHost> for focus loss and
 * ContextHandler<ITypedControlHost> for text changes.
 */
using AppKit;
using Foundation;
using Ui;

namespace Menus
{
    public class PasswordField : NSSecureTextField, ITypedControlHost, IControlHost
    {
        private ContextHandler<IControlHost> lostFocusHandler;
        private ContextHandler<IControlHost> gotFocusHandler;
        private ContextHandler<ITypedControlHost> textChangedHandler;

        /// <summary>
        /// GetControl returns this, so these calls set the field's own cell to one line with no
        /// wrapping and horizontal scrolling.
        /// </summary>
        public PasswordField()
        {
            GetControl().Cell.UsesSingleLineMode = true;
            GetControl().Cell.Wraps = false;
            GetControl().Cell.Scrollable = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)System.Delegate.Combine(lostFocusHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)System.Delegate.Remove(lostFocusHandler, handler); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)System.Delegate.Combine(gotFocusHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)System.Delegate.Remove(gotFocusHandler, handler); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<ITypedControlHost> handler) { textChangedHandler = (ContextHandler<ITypedControlHost>)System.Delegate.Combine(textChangedHandler, handler); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<ITypedControlHost> handler) { textChangedHandler = (ContextHandler<ITypedControlHost>)System.Delegate.Remove(textChangedHandler, handler); }

        public NSControl GetControl() => this;

        /// <summary>
        /// Handlers run before the base call, so they fire whether or not the responder change is
        /// accepted.
        /// </summary>
        public override bool ResignFirstResponder()
        {
            lostFocusHandler?.Invoke(this);
            return base.ResignFirstResponder();
        }

        public override bool BecomeFirstResponder()
        {
            gotFocusHandler?.Invoke(this);
            return base.BecomeFirstResponder();
        }

        /// <summary>
        /// Called on each edit, and text-change subscribers run before the base implementation.
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            textChangedHandler?.Invoke(this);
            base.DidChange(notification);
        }
    }
}
