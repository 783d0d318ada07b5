/*
 * Builds one document-modal window, red with centered white read-only text from the string table,
 * and attaches it to or detaches it from a parent window as a sheet. The constructor prepares the
 * window, ShowSheet begins the sheet, and HideSheet ends it.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using App.Platform;


namespace Ui {
    public class NoticeSheet {
        private NSWindow sheet;

        public NoticeSheet() {
            // The frame is zero-sized, so the text view created below starts with the content
            // view's empty bounds.
            sheet = new NSWindow(new CGRect(0, 0, 0, 0), NSWindowStyle.DocModal, NSBackingStore.Buffered, false) {
                AutorecalculatesKeyViewLoop        = true
            };
            sheet.BackgroundColor                = NSColor.Red;
            // Lets the application terminate while this sheet is modal.
            sheet.PreventsApplicationTerminationWhenModal = false;
            var text = new NSTextView(sheet.ContentView.Bounds);
            text.Editable                = false;
            text.BackgroundColor         = NSColor.Clear;
            text.TextColor               = NSColor.White;
            text.Alignment               = NSTextAlignment.Center;
            text.Value                   = StringTable.bx();
            sheet.ContentView.AddSubview(text);
        }


        public void ShowSheet(NSWindow parent) {
            NSApplication.SharedApplication.BeginSheet(sheet, parent);
        }


        public void HideSheet() {
            NSApplication.SharedApplication.EndSheet(sheet);
            // EndSheet ends the modal session, and OrderOut then takes the window off screen.
            sheet.OrderOut(sheet);
        }
    }
}
