/*
 * Wraps AppKit NSAlert in static helpers that show messages, confirmations, button choices, a text
 * prompt and alerts attached to a window as sheets. The blocking helpers call RunModal and turn
 * its return code into a bool, a string, an invoked action or a chosen value. The asynchronous
 * helpers attach the alert as a sheet and complete a Task when it is answered. Button choices are
 * passed as NamedValue or ActionButton pairs, and the pressed button's index is recovered from the
 * 1000-based response code. The timed and cancellable sheet variants share a
 * CancellationTokenSource with the caller, which both dismisses the sheet and marks it answered.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using AppShell;
using AppUi;
using App.Platform;

namespace Controls
{
    public class AlertDialog
    {
        public static void ShowMessage(string message)
        {
            var alert = new NSAlert();
            alert.MessageText = message;
            alert.RunModal();
        }

        public static void ShowStyledMessage(string message, NSAlertStyle alertStyle)
        {
            var alert = new NSAlert();
            alert.MessageText = message;
            alert.AlertStyle = alertStyle;
            alert.RunModal();
        }

        public static void ShowTitledMessage(string message, string informativeText, NSAlertStyle alertStyle)
        {
            // Reuses ShowMessageWithButton with the localized OK label as the only button.
            ShowMessageWithButton(message, informativeText, LocalizationResources.Strings.DialogOkayButton, alertStyle);
        }

        public static void ShowMessageWithButton(string message, string informativeText, string buttonText, NSAlertStyle alertStyle)
        {
            // The legacy WithMessage factory takes default, alternate and other button titles, so
            // passing null for the last two leaves a single button.
            var alert = NSAlert.WithMessage(message, buttonText, null, null, informativeText);
            alert.AlertStyle = alertStyle;
            alert.RunModal();
        }

        public static bool ConfirmOkCancel(string message, string informativeText)
        {
            var alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, LocalizationResources.Strings.DialogCancelButton, null, informativeText);
            alert.AlertStyle = NSAlertStyle.Informational;
            var result = alert.RunModal();
            // With the legacy WithMessage factory, RunModal returns 1 for the default (OK) button
            // and 0 for the alternate (Cancel) button, so only OK yields true.
            return result == 1;
        }

        public static bool ConfirmWithSuppression(string message, string informativeText, out bool result)
        {
            var alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, LocalizationResources.Strings.DialogCancelButton, null, informativeText);
            alert.ShowsSuppressionButton = true;
            alert.AlertStyle = NSAlertStyle.Informational;
            var checkedValue = alert.RunModal();
            // The checkbox state is read after RunModal returns, so the caller gets it whether OK
            // or Cancel was pressed.
            result = alert.SuppressionButton.State == NSCellStateValue.On;
            return checkedValue == 1;
        }

        public static bool ConfirmLocalized(string message, string informativeText)
        {
            var alert = NSAlert.WithMessage(message, StringTable.YesButton(), StringTable.NoButton(), null, informativeText);
            alert.AlertStyle = NSAlertStyle.Informational;
            var result = alert.RunModal();
            // Uses the same code mapping as ConfirmOkCancel: true only for the Yes button.
            return result == 1;
        }

        public static void ShowInformative(string message, string informativeText)
        {
            var alert = new NSAlert()
            { MessageText = message, InformativeText = informativeText };
            alert.RunModal();
        }

        public static void ShowWithButtons(string informativeText, string message = null, NSAlertStyle alertStyle = NSAlertStyle.Informational, params ActionButton[] buttons)
        {
            var alert = new NSAlert();
            alert.AlertStyle = alertStyle;
            // A null message or informative text leaves the alert's own default in place rather
            // than assigning null.
            if (message != null)
            {
                alert.MessageText = message;
            }
            if (informativeText != null)
            {
                alert.InformativeText = informativeText;
            }
            foreach (var i in buttons)
            {
                alert.AddButton(i.GetName());
            }
            var ins = alert.RunModal(); //e.g. 1000 thru 1999
            // The order of AddButton calls fixes the codes: the first button returns 1000, the
            // second 1001 and so on, so the third button gives 1002 - 1000 = 2, its array index.
            var buttonNumber = ins - 1000;
            // Invokes the chosen action; ActionButton.Create puts a no-op in place of a missing
            // action.
            buttons[(long)buttonNumber].GetValue()();
        }

        public static T ShowWithValueButtons<T>(string informativeText, string message = null, NSAlertStyle alertStyle = NSAlertStyle.Informational, params NamedValue<T>[] buttons)
        {
            var alert = new NSAlert();
            alert.AlertStyle = alertStyle;
            if (message != null)
            {
                alert.MessageText = message;
            }
            if (informativeText != null)
            {
                alert.InformativeText = informativeText;
            }
            foreach (var i in buttons)
            {
                alert.AddButton(i.GetName());
            }
            var ins = alert.RunModal(); //e.g. 1000 thru 1999
            var buttonNumber = ins - 1000;
            // Uses the same 1000-based mapping as ShowWithButtons, but returns the chosen button's
            // value instead of invoking it.
            return buttons[(long)buttonNumber].GetValue();
        }

        public static Task ShowSheetAsync(NSWindow window, string message, NSAlertStyle alertStyle)
        {
            // Passes the bundle version as the alert's headline and the given message as its
            // informative text.
            return ShowSheetWithInfoAsync(window, AppDelegate.BundleVersion(), message, alertStyle);
        }

        public static async Task ShowSheetWithInfoAsync(NSWindow window, string message, string informativeText, NSAlertStyle alertStyle)
        {
            var alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, null, null, informativeText);
            alert.AlertStyle = alertStyle;
            await alert.BeginSheetAsync(window);
        }

        public static async Task<T0> ShowTimedSheetAsync<T0>(TimeSpan timeout, NSWindow window, System.Threading.CancellationTokenSource Seppuku, NSAlertStyle alertStyle, string message, string informativeText, params NamedValue<T0>[] buttons)
        {
            // The cancellation source is checked only after the delay, so cancelling earlier
            // suppresses the sheet and the call returns default(T0) once the timeout has elapsed.
            await TimerDelay.Delay(timeout);
            if (!Seppuku.IsCancellationRequested)
            {
                return await ShowSheetWithButtonsAsync(window, Seppuku, alertStyle, message, informativeText, buttons);
            }
            return default(T0);
        }

        public static Task<T0> ShowSheetWithButtonsAsync<T0>(NSWindow window, System.Threading.CancellationTokenSource Seppuku, NSAlertStyle alertStyle, string message, string informativeText, params NamedValue<T0>[] buttons)
        {
            var tcs = new TaskCompletionSource<T0>();
            bool cancelled = false;
            var alert = NSAlert.WithMessage(message, null, null, null, informativeText);
            alert.ShowsSuppressionButton = false;
            // Reverses the caller's params array in place; the response index is later looked up
            // in this reversed order.
            Array.Reverse(buttons);
            for (var i = 0;i < buttons.Length; i++)
            {
                // Titles of buttons the alert already has are overwritten first, and any remaining
                // buttons are appended.
                if (alert.Buttons.Length > i)
                {
                    alert.Buttons[i].Title = buttons[i].GetName();
                }
                else
                {
                    alert.AddButton(buttons[i].GetName());
                }
            }
            alert.BeginSheetForResponse(window, response =>
            {
                // Marks the sheet answered and cancels the shared source, so the background waiter
                // below wakes and does not end the sheet a second time.
                cancelled = true;
                Seppuku.Cancel();
                // Small responses such as NSModalResponse.OK (1) are shifted into the 1000-based
                // range: 1 + 999 = 1000, which gives index 0.
                if (response <= buttons.Length)
                {
                    response += 999;
                }
                // A real button click gives 1000 plus its position, so the second button maps to
                // index 1 of the reversed array.
                var b = response - 1000;
                tcs.TrySetResult(
                buttons[(long)b].GetValue());
            });
            Task.Run(() =>
            {
                // Blocks a thread-pool thread until the source is cancelled, either by the
                // response handler above or by the caller.
                Seppuku.Token.WaitHandle.WaitOne();
                if (!cancelled)
                {
                    cancelled = true;
                    // When the caller cancels first, the sheet is ended on the main thread with
                    // OK. The response handler then resolves the task with buttons[0], which is
                    // the last button the caller passed.
                    window.InvokeOnMainThread(() =>
                    {
                        window.EndSheet(alert.Window, NSModalResponse.OK);
                    });
                }
            });
            return tcs.Task;
        }

        public static string PromptForText(string message, string subtitle, string placeholder = "")
        {
            // A 300 by 20 point text field becomes the alert's accessory view, and Layout is
            // called so the field is placed before the modal run.
            var tf = new NSTextField(new CGRect(0, 0, 300, 20));
            var alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, LocalizationResources.Strings.DialogCancelButton, null, subtitle);
            alert.AccessoryView = tf;
            alert.Layout();
            var result = alert.RunModal();
            // Result 1 is the default OK button; Cancel returns an empty string, which cannot be
            // told apart from an empty entry.
            if (result == 1)
            {
                return tf.StringValue;
            }
            return string.Empty;
        }
    }
}
