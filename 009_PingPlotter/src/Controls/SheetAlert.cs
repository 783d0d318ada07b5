/*
 * Shows a single-button alert as a sheet on a window and runs a callback when it is answered. A
 * shared flag lets that callback fire at most once, and MarkResponded sets the flag so a later
 * answer is ignored.
 */
using System;
namespace Controls
{
    public class SheetAlert
    {
        private AppKit.NSAlert alert;
        private Action ret;
        private bool cancelled;

        public SheetAlert(AppKit.NSWindow w, string message, string informativeText, string buttonText, Action ret)
        {
            this.ret = ret;
            this.alert = AppKit.NSAlert.WithMessage(message, buttonText, null, null, informativeText);
            alert.BeginSheetForResponse(w, OnResponse);
        }

        void OnResponse(nint obj)
        {
            if(cancelled)
            {
                return;
            }
            cancelled = true;
            ret();
        }

        public void MarkResponded()
        {
            if(cancelled)
            {
                return;
            }
            cancelled = true;
        }
    }
}
