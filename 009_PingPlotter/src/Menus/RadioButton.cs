/*
 * Wraps an AppKit radio button with a group name, focus notifications and two selection paths. A
 * key-value observer on the button's cell compares old and new values. When they differ, it calls
 * the single SelectionChanged delegate, which RadioGroupRegistry assigns so it can uncheck the
 * rest of the group. The multicast selected list, registered through the RadioButton-typed
 * AddActivatedHandler, fires only through RaiseSelected, and the registry calls that after the
 * group has settled. Focus loss and gain come from the first-responder overrides.
 */
using System;
using System.Runtime.CompilerServices;
using AppKit;
using Foundation;
using Ui;

namespace Menus
{
    public class RadioButton : AttributedButtonBase, IControlHost
    {
        /// <summary>
        /// RadioGroupRegistry files buttons under the lower-cased name, so set it before Register.
        /// Renaming the button later makes the registry look up a different list.
        /// </summary>
        private string groupName;

        public string GroupName() => groupName;

        public void SetGroupName(string name) => groupName = name;

        private ContextHandler<IControlHost> lostFocusHandler;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)Delegate.Combine(lostFocusHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<IControlHost> handler) { lostFocusHandler = (ContextHandler<IControlHost>)Delegate.Remove(lostFocusHandler, handler); }

        private ContextHandler<IControlHost> gotFocusHandler;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)Delegate.Combine(gotFocusHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveClosedHandler(ContextHandler<IControlHost> handler) { gotFocusHandler = (ContextHandler<IControlHost>)Delegate.Remove(gotFocusHandler, handler); }

        private ContextHandler<RadioButton> selectedHandler;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddActivatedHandler(ContextHandler<RadioButton> handler) { selectedHandler = (ContextHandler<RadioButton>)Delegate.Combine(selectedHandler, handler); }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveActivatedHandler(ContextHandler<RadioButton> handler) { selectedHandler = (ContextHandler<RadioButton>)Delegate.Remove(selectedHandler, handler); }

        /// <summary>
        /// Holds one delegate, not a list, so each assignment replaces it. The registry sets it to
        /// null while it changes this button's state itself.
        /// </summary>
        public ContextHandler<RadioButton> SelectionChanged = null;

        public NSControl GetControl() => this;

        /// <summary>
        /// Keeps the observer returned by AddObserver referenced for the button's lifetime.
        /// </summary>
        private IDisposable stateObserver;

        public bool IsChecked() => State == NSCellStateValue.On;

        public void SetChecked(bool isChecked) => State = isChecked ? NSCellStateValue.On : NSCellStateValue.Off;

        public void RaiseSelected() => selectedHandler?.Invoke(this);

        public RadioButton(string groupName)
        {
            SetButtonType(NSButtonType.Radio);
            SetGroupName(groupName);
            stateObserver = Cell.AddObserver(App.Platform.StringTable.GetString717(), NSKeyValueObservingOptions.Old | NSKeyValueObservingOptions.New, OnStateChanged);
        }

        private void OnStateChanged(NSObservedChange change)
        {
            // Both values are read as booleans, so only a move between zero and non-zero counts as
            // a change.
            var oldValue = (change.OldValue as NSNumber).BoolValue;
            var newValue = (change.NewValue as NSNumber).BoolValue;

            if (oldValue != newValue)
            {
                SelectionChanged?.Invoke(this);
            }
        }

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
    }
}
