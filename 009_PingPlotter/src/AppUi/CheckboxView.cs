/*
 * A view holding one push-on/push-off button used as a toggle. The button starts in the off state
 * and is stretched to the view's full width at a fixed height of 25 on each layout.
 */
using App.Platform;
using AppKit;
using CoreGraphics;

namespace AppUi
{
    public class CheckboxView : NSView
    {
        public NSButton checkbox;
        public CheckboxView()
        {
            checkbox = new NSButton();
            checkbox.BezelStyle = NSBezelStyle.TexturedRounded;
            checkbox.SetButtonType(NSButtonType.PushOnPushOff);
            checkbox.Title = StringTable.GetString425();
            checkbox.Bordered = true;

            checkbox.State = NSCellStateValue.Off;

            checkbox.Frame = new CGRect(0.0f, 0.0f, 100.0f, 25.0f);
        
            AddSubview(checkbox);
        }
        public override void Layout()
        {
            // The width follows the view's frame so the toggle resizes with its container. The
            // 100-wide frame set in the constructor applies only until the first layout.
            checkbox.Frame = new CGRect(0, 0, Frame.Width, 25);

            checkbox.Hidden = false;

            base.Layout();
        }
    }
}
