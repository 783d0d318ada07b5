/*
 * Provides a black, layer-backed view that fills its parent and dims whatever lies beneath it.
 * Each time it is added to a superview it resets to fully transparent and fades in to 0.8 opacity
 * over half a second.
 */
using System;
using AppKit;
using CoreGraphics;

namespace AppUi
{
    public class FadeOverlayView : NSView
    {
        private const float OverlayAlpha = 0.8f;

        public FadeOverlayView(IntPtr handle) : base(handle)
        {
        }

        public FadeOverlayView()
        {
            AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            WantsLayer = true;
            Layer.BackgroundColor = NSColor.Black.CGColor;
            AlphaValue = 0;
        }

        /// <summary>
        /// Left empty on purpose: the layer's black background does all the drawing.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
            AlphaValue = 0;
            NSAnimationContext.RunAnimation(
                c =>
                {
                    c.Duration = 0.5;
                    Animator.AlphaValue = OverlayAlpha;
                }, null);
        }
    }
}
