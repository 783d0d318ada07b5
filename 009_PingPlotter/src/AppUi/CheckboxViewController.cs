/*
 * Wraps a CheckboxView and exposes its toggle state as a bool getter/setter pair. Each click is
 * forwarded to the subscribed Action<bool> handlers with the state after the click. LoadView must
 * run before Checked or the click handler is used, since both reach the view's button.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace AppUi
{
    public class CheckboxViewController : AppKit.NSViewController
    {
        private Action<bool> _StateChanged;

        [System.Reflection.Obfuscation(Exclude = true)]
        public new CheckboxView View
        {
            get { return (CheckboxView)base.View; }
            set { base.View = value; }
        }

        public override void LoadView()
        {
            View = new CheckboxView();

            // Wires the button's click to the handler list; done here because the button exists
            // only once the view is created.
            View.checkbox.Activated += new EventHandler(CheckBoxActivated);
        }

        public bool Checked()
        {
            return View.checkbox.State == AppKit.NSCellStateValue.On;
        }

        public void Checked(bool value)
        {
            View.checkbox.State = value ? AppKit.NSCellStateValue.On : AppKit.NSCellStateValue.Off;
        }

        /// <summary>
        /// Adds the handler with a compare-and-swap loop. The combined delegate is stored only if
        /// the field still holds the value it was built from. Otherwise the loop retries with the
        /// newer value, so concurrent adds are not lost.
        /// </summary>
        public void AddCheckedChanged(Action<bool> action)
        {
            Action<bool> initialHandler = _StateChanged;

            Action<bool> assumedHandler;

            do
            {
                assumedHandler = initialHandler;
                Action<bool> newHandler = (Action<bool>)System.Delegate.Combine(assumedHandler, action);
                initialHandler = System.Threading.Interlocked.CompareExchange<Action<bool>>(ref _StateChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        /// <summary>
        /// Same retry loop as AddCheckedChanged, but it removes the handler; removing a handler
        /// that was never added leaves the list as it was.
        /// </summary>
        public void RemoveCheckedChanged(Action<bool> action)
        {

            Action<bool> initialHandler = _StateChanged;

            Action<bool> assumedHandler;

            do
            {
                assumedHandler = initialHandler;
                Action<bool> newHandler = (Action<bool>)System.Delegate.Remove(assumedHandler, action);
                initialHandler = System.Threading.Interlocked.CompareExchange<Action<bool>>(ref _StateChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        private void CheckBoxActivated(object sender, EventArgs e)
        {
            // Reads the state back from the button, so handlers receive the value after the
            // toggle. With no subscribers, nothing is called.
            _StateChanged?.Invoke(Checked());
        }
    }
}
