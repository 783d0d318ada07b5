/*
 * Draws a triangular button that fades in and out, and raises Clicked on a single click once
 * SetEnabled(true) has run. SetEnabled stores the flag that MouseEntered and MouseUp check, so a
 * disabled button ignores clicks and shows no hand cursor.
 */
using System;
using AppKit;
using CoreGraphics;
using LocalizationResources;
using c;
using a;
using Controls;

namespace AlertLog.Views
{
	using Strings = LocalizationResources.Strings;
	public class QuickLiveScrollButton : GraphViewBase
	{
		public const float IconInset = 10f;
		public const float MaxWidth = 60f;
		public const float Spacing = 15f;
		public const float LineWidth = 6f;

		public event Action Clicked;

		public QuickLiveScrollButton (nint handle) : base (handle)
		{
		}

		public QuickLiveScrollButton (TimeGraphContainerView tgvc, Events.HostLatencyTracker tgvm, Assets.LatencyGraph backing) : base (tgvc, tgvm, backing)
		{
			ToolTip = Strings.TimeGraphQuickLiveScrollToolTip;
			// Starts invisible until SetEnabled(true).
			AlphaValue = 0;
			
		} 
		
		bool readied;
		NSTrackingArea trackingArea;
		/// <summary>
		/// Setting alpha through Animator fades the button rather than switching it at once.
		/// </summary>
		public void SetEnabled (bool ready)
		{
			readied = ready;
			((NSView)Animator).AlphaValue = ready ? 1 : 0;
		}
		
		public override void UpdateTrackingAreas ()
		{
			// The old area is removed before a new one is added for the current bounds, so areas
			// don't accumulate on resize.
			if (trackingArea != null) { RemoveTrackingArea (trackingArea); }
			trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
			AddTrackingArea (trackingArea);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			if(readied)
			{
				NSCursor.PointingHandCursor.Set ();
			}
		}
		
		public override void MouseExited (NSEvent theEvent)
		{
			NSCursor.ArrowCursor.Set ();
		}
		public override void MouseUp (NSEvent theEvent)
		{
			// ClickCount == 1 ignores the second half of a double-click.
			if(readied && theEvent.ClickCount == 1)
			{
				Clicked();
			}
			base.MouseUp (theEvent);
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

			// The triangle runs from the two left corners to the middle of the right edge, so it
			// points right.
			ctx.AddLines (new [] { new CGPoint (0, 0), new CGPoint (Bounds.Width, Bounds.Height/2),  new CGPoint (0,  Bounds.Height) });
			ctx.SetFillColor (Assets.CoreColorExtensions.ToCGColor (ThemeColors.g (AppearanceMonitor.GetAppearanceState ())));
			ctx.FillPath ();
		}
	}
}
