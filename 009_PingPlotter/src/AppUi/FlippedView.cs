/*
 * A view whose origin is at the top left, so y grows downward for its subviews.
 */
using AppKit;
using CoreGraphics;

namespace AppUi
{
    public class FlippedView : NSView
    {
        public override bool IsFlipped
        {
            get { return true; }
        }

        public FlippedView()
        {
        }

        public FlippedView(CGRect frame) : base(frame)
        {
        }
    }
}
