/*
 * Defines a scroll view with a flipped, top-down coordinate system that shows only a vertical
 * scroller, which auto-hides, and no border.
 */
using System.Runtime.CompilerServices;

using AppKit;

namespace Controls
{
    public class FlippedScrollView : NSScrollView
    {
        public override bool IsFlipped => true;
        
        public FlippedScrollView()
        {
            HasVerticalScroller = true;
            HasHorizontalScroller = false;
            BorderType = NSBorderType.NoBorder;
            AutohidesScrollers = true;
        }
    }
}
