/*
 * Lays out a settings window as a section outline on the left, a page area on the right and a
 * Cancel/Save button pair in the bottom-right corner. The constructor creates and adds every
 * subview once. ResizeSubviewsWithOldSize recomputes all frames from Bounds each time the view is
 * resized. Because the view is flipped, Y grows downward from the top edge, so the bottom edge
 * sits at Bounds.Height.
 */
using a;
using AppKit;
using CoreGraphics;
using NLog;

namespace PingPlotter.Mac
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SettingsWindowContentView : NSView
    {
        public override bool IsFlipped => true;

        public SettingsOutlineView OutlineView { get; private set; }
        public NSScrollView PageScrollView { get; private set; }
        public NSButton ButtonCancel { get; private set; }
        public NSButton ButtonSave { get; private set; }

        const float OUTLINE_VIEW_WIDTH = 170f;

        public SettingsWindowContentView()
        {
            // The outline lives in its own scroll view, kept in _outlineScrollView, so a long
            // section list can scroll independently of the page.
            OutlineView = new SettingsOutlineView();

            _outlineScrollView = new NSScrollView();
            _outlineScrollView.BorderType = NSBorderType.NoBorder;
            _outlineScrollView.DocumentView = OutlineView;
            _outlineScrollView.AutoresizesSubviews = true;
            AddSubview(_outlineScrollView);

            PageScrollView = new NSScrollView();
            PageScrollView.DrawsBackground = false;
            AddSubview(PageScrollView);

            ButtonCancel = new NSButton();
            ButtonCancel.Title = LocalizationResources.Strings.DialogCancelButton;
            ButtonCancel.BezelStyle = NSBezelStyle.Rounded;
            ButtonCancel.SizeToFit();
            // Negative insets grow the sized-to-fit frame by 6 points on each side and 2 points
            // top and bottom.
            ButtonCancel.Frame = ButtonCancel.Frame.Inset(-6, -2);
            AddSubview(ButtonCancel);

            ButtonSave = new NSButton();
            ButtonSave.Title = LocalizationResources.Strings.DialogSaveButton;
            ButtonSave.BezelStyle = NSBezelStyle.Rounded;
            ButtonSave.SizeToFit();
            // Save takes Cancel's enlarged frame, so both buttons have the same size even if their
            // titles differ in width.
            ButtonSave.Frame = ButtonCancel.Frame;
            AddSubview(ButtonSave);
        }

        const float WINDOW_PADDING = 7f;
        const float WINDOW_PADDING_DOUBLE = WINDOW_PADDING * 2;
        const float WINDOW_PADDING_HALF = WINDOW_PADDING / 2;
        const float DIALOG_BUTTON_HEIGHT = 30f;

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            var saveBtn = ButtonSave.Frame;
            saveBtn.X = Bounds.Width - WINDOW_PADDING - saveBtn.Width;
            saveBtn.Y = Bounds.Height - WINDOW_PADDING - saveBtn.Height;
            ButtonSave.Frame = saveBtn;

            var cancelBtn = ButtonCancel.Frame;
            // Cancel sits to the left of Save with a 3.5-point gap and shares Save's row.
            cancelBtn.X = saveBtn.X - WINDOW_PADDING_HALF - cancelBtn.Width;
            cancelBtn.Y = saveBtn.Y;
            ButtonCancel.Frame = cancelBtn;

            // Example with Bounds 600x400: Inflate(-14,-14) turns (0,0,170,400) into
            // (14,14,142,372), and the width then becomes 156, so the outline ends at x=170. Its
            // height is reduced by one button height to leave room for the buttons.
            var outlineRect = new CGRect(0, 0, OUTLINE_VIEW_WIDTH, Bounds.Height);
            outlineRect.Inflate(-WINDOW_PADDING_DOUBLE, -WINDOW_PADDING_DOUBLE);
            outlineRect.Width += WINDOW_PADDING_DOUBLE;
            outlineRect.Height -= saveBtn.Height;
            _outlineScrollView.Frame = outlineRect;

            // In the same 600x400 example, (170,0,430,400) becomes (184,14,402,372), minus one
            // button height, leaving a 14-point gap after the outline.
            var pageRect = new CGRect(OUTLINE_VIEW_WIDTH, 0, Bounds.Width - OUTLINE_VIEW_WIDTH, Bounds.Height);
            pageRect.Inflate(-WINDOW_PADDING_DOUBLE, -WINDOW_PADDING_DOUBLE);
            pageRect.Height -= saveBtn.Height;
            PageScrollView.Frame = pageRect;

            // The base call runs last, after the frames above are already set.
            base.ResizeSubviewsWithOldSize(oldSize);
        }

        NSScrollView _outlineScrollView;
    }
}
