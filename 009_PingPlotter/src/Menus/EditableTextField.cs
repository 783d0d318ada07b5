/*
 * Wraps an AppKit text field so callers can subscribe to three notifications: editing ended,
 * editing began and text changed. Each one is a multicast delegate that is combined and removed
 * under an instance lock, and it is raised only when not null, so an empty list does nothing.
 * Editing began and ended come from the field's own events, which the constructor wires up. Text
 * changes come from the DidChange override. The delegate type passed to AddActivatedHandler picks
 * the list: ContextHandler<IControlHost> joins editing ended and ContextHandler<ITypedControlHost>
 * joins text changed.
 */
using System;
using AppKit;
using Foundation;
using Ui;

namespace Menus
{
    public class EditableTextField : NSTextField, ITypedControlHost, IControlHost
    {
        private ContextHandler<IControlHost> lostFocusHandler;
        private ContextHandler<IControlHost> gotFocusHandler;
        private ContextHandler<ITypedControlHost> textChangedHandler;

        /// <summary>
        /// Synchronized locks on this instance, so concurrent add and remove calls cannot lose an
        /// update. Combining into a null field just yields the handler.
        /// </summary>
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
        /// True gives one scrolling line with no wrapping. False wraps the text and turns scrolling
        /// off.
        /// </summary>
        public EditableTextField(bool singleLine)
        {
            Cell.UsesSingleLineMode = singleLine;
            Cell.Wraps = !singleLine;
            Cell.Scrollable = singleLine;
            // These subscriptions last as long as the field, because nothing removes them.
            EditingEnded += OnEditingEnded;
            EditingBegan += OnEditingBegan;
        }

        private void OnEditingBegan(object sender, EventArgs e) => gotFocusHandler?.Invoke(this);

        private void OnEditingEnded(object sender, EventArgs e) => lostFocusHandler?.Invoke(this);

        /// <summary>
        /// Runs on each text edit, and subscribers are called before the base implementation.
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            textChangedHandler?.Invoke(this);
            base.DidChange(notification);
        }
    }
}
