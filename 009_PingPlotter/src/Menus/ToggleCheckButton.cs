/*
 * Wraps an AppKit switch-style check box with focus notifications and a state-change notification.
 * A key-value observer on the button's cell compares the old and new values as booleans and raises
 * the state-changed list when they differ. Unlike RadioButton, it has no group and no separate
 * selected path. Each list is a multicast delegate that is combined and removed under an instance
 * lock. The delegate type passed to AddActivatedHandler picks the list:
 * ContextHandler<IControlHost> for focus loss and ContextHandler<ToggleCheckButton> for state
 * changes.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Ui;

namespace Menus
{
    public class ToggleCheckButton : AttributedButtonBase, IControlHost
    {
        private ContextHandler<IControlHost> lostFocusHandler;
        private ContextHandler<IControlHost> gotFocusHandler;
        private ContextHandler<ToggleCheckButton> stateChangedHandler;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)Delegate.Combine(lostFocusHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)Delegate.Remove(lostFocusHandler, handler); }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)Delegate.Combine(gotFocusHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)Delegate.Remove(gotFocusHandler, handler); }

        public NSControl GetControl() => this;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<ToggleCheckButton> handler) { stateChangedHandler = (ContextHandler<ToggleCheckButton>)Delegate.Combine(stateChangedHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<ToggleCheckButton> handler) { stateChangedHandler = (ContextHandler<ToggleCheckButton>)Delegate.Remove(stateChangedHandler, handler); }

        /// <summary>
        /// Kept so the observer created in the constructor stays referenced for the button's
        /// lifetime.
        /// </summary>
        private IDisposable stateObserver;

        public bool IsChecked() => State == NSCellStateValue.On;

        /// <summary>
        /// Nothing here detaches the observer around this call, unlike the way RadioGroupRegistry
        /// handles RadioButton.
        /// </summary>
        public void SetChecked(bool isChecked) => State = isChecked ? NSCellStateValue.On : NSCellStateValue.Off;

        public ToggleCheckButton()
        {
            SetButtonType(NSButtonType.Switch);
            stateObserver = Cell.AddObserver(App.Platform.StringTable.GetString717(), NSKeyValueObservingOptions.Old | NSKeyValueObservingOptions.New, OnStateChanged);
        }

        private void OnStateChanged(NSObservedChange change)
        {
            // A change from zero to non-zero, or the reverse, raises the handlers. Two non-zero
            // values count as equal.
            var oldValue = (change.OldValue as NSNumber).BoolValue;
            var newValue = (change.NewValue as NSNumber).BoolValue;

            if (oldValue != newValue)
            {
                stateChangedHandler?.Invoke(this);
            }
        }

        public override bool ResignFirstResponder()
        {
            // Focus-loss subscribers run before the base call, regardless of its result.
            lostFocusHandler?.Invoke(this);
            return base.ResignFirstResponder();
        }

        public override bool BecomeFirstResponder()
        {
            gotFocusHandler?.Invoke(this);
            return base.BecomeFirstResponder();
        }
    }
}
