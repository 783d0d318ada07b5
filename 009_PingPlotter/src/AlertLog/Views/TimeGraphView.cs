/*
 * Shows a popover with time-based text when the pointer rests over the graph, and draws sample
 * marks as the background. MouseMoved closes any open popover when the pointer reaches a new spot
 * and restarts an 1100 ms timer. When the timer fires, ShowDetailInfo shows text only if the
 * pointer is still where that event left it. Scrolling, leaving the view, or clicking while zoom
 * is enabled also close the popover. HostPopover resizes its label to each text before showing.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Model;
using Ui;
using c;
using Controls;
using AppUi;
using App.Platform;

namespace AlertLog.Views
{
	public class TimeGraphHoverView : GraphViewBase
	{
		Lazy<HostPopover> m_detailPopup;
		NSTrackingArea m_trackingArea;
		CGPoint m_mouseLocation;
		private IHostStatDef[] m_currentStats;
		
		int m_index;
		string m_text;
		int[] m_values;

		Func<CGPoint, DateTime> m_timeAtPoint;
		Func<DateTime, nfloat, string> m_formatTimeLabel;
		Func<DateTime, nfloat> m_xAtTime;
		Func<bool> m_isZoomEnabled;
		NSTimer m_hoverTimer;

		public override bool IsFlipped { get { return true; } }

		public TimeGraphHoverView (TimeGraphContainerView owner, Events.HostLatencyTracker model, Assets.LatencyGraph backing) : base (owner, model, backing)
		{
			// Lazy, so no popover exists until the first hover. Dismiss checks IsValueCreated so
			// it never creates one just to close it.
			m_detailPopup = new Lazy<HostPopover> (() => new HostPopover ());
			m_timeAtPoint = owner.TimeAtPoint;
			// The text depends only on the time and the model's fraction for that time, cast to
			// int.
			m_formatTimeLabel = (time, x) => model.BuildTooltip (time, (int)model.ComputeFraction (time));
			m_xAtTime = owner.XAtTime;
			m_isZoomEnabled = owner.IsZoomEnabled;
		}

		CGColor BackMajorColor { get { return Assets.CoreColorExtensions.ToCGColor (ThemeColors.f (AppearanceMonitor.GetAppearanceState ())); } }

		CGColor BackMinorColor { get { return Assets.CoreColorExtensions.ToCGColor (ThemeColors.D (AppearanceMonitor.GetAppearanceState ())); } }

		public override void DrawRect (CGRect dirtyRect)
		{
			ThemeColors.StrokePaint paint = ThemeColors.h (AppearanceMonitor.GetAppearanceState ());
			GraphRenderer.DrawSampleMarks (NSGraphicsContext.CurrentContext.GraphicsPort, Bounds, Assets.CoreColorExtensions.ToCGColor (paint.yL), BackMajorColor, BackMinorColor);
		}

		public override void UpdateTrackingAreas ()
		{
			if (m_trackingArea != null) { RemoveTrackingArea (m_trackingArea); }
			// With InVisibleRect, AppKit tracks the visible part of the view rather than the
			// rectangle passed here.
			m_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
			AddTrackingArea (m_trackingArea);
			base.UpdateTrackingAreas();
		}

		public override void ScrollWheel (NSEvent theEvent)
		{
			base.ScrollWheel (theEvent);
			Dismiss ();
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			if(m_isZoomEnabled()) { Dismiss (); }
		}

		private void ShowDetailInfo (CGPoint newMouseLoc)
		{
			try
			{
				HostPopover det = m_detailPopup.Value;
				// An open popover is closed first so that it can reappear at the new spot.
				if(m_detailPopup.Value.Shown) { Dismiss (); }


				if(m_isZoomEnabled()){
					// Clearing the location blocks later timer callbacks from showing anything
					// until the mouse moves again.
					m_mouseLocation = default(CGPoint);
					Dismiss ();
					return;
				}
				
				if(Window == null) { return; }
				CGPoint convertedPoint = ConvertPointFromView (m_mouseLocation, null);

				DateTime target = m_timeAtPoint(m_mouseLocation);

				// CGPoint.Empty means "no location". A timer whose location differs from the
				// latest one dismisses instead of showing.
				if(m_mouseLocation != CGPoint.Empty && newMouseLoc == m_mouseLocation) {

					string timeString = m_formatTimeLabel(target, convertedPoint.X);

					// The anchor is 5 points wide and a fifth of the view's height tall, just left
					// of and above the point; a null text shows nothing.
					if(timeString != null) { det.ShowText (timeString, this, new CGRect(convertedPoint.X -1, convertedPoint.Y -2, 5, Bounds.Height/5)); }
				}
				else { Dismiss (); }
			}
			catch(Exception e) {
				// Exceptions go to the report dialog instead of escaping the timer callback.
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			if(theEvent.LocationInWindow != m_mouseLocation) {
				m_mouseLocation = theEvent.LocationInWindow;
				Dismiss ();
			}
			m_hoverTimer?.Invalidate ();

			// Each move restarts the delay, so the popover appears only after the pointer rests
			// for 1100 ms.
			m_hoverTimer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds(1100), (t) => ShowDetailInfo(theEvent.LocationInWindow));
		}

		public override void MouseExited (NSEvent theEvent)
		{
			m_hoverTimer?.Invalidate ();
			// Resetting to Empty stops any pending callback from showing a popover.
			m_mouseLocation = CGPoint.Empty;
			Dismiss ();
			base.MouseExited (theEvent);
		}

		public void Dismiss ()
		{
			if(m_detailPopup.IsValueCreated && m_detailPopup.Value.Shown) { m_detailPopup.Value.Close (); }
		}
	}
}

namespace Controls
{
	public class HostPopover : NSPopover
	{
		private CommentLabelView m_label;
		private readonly AttributedTextBuilder m_stringAttributes;
		public HostPopover ()
		{
			m_stringAttributes = new AttributedTextBuilder().LineHeight((nfloat)1.1f).Alignment(NSTextAlignment.Left);
			CommentLabelView label = new CommentLabelView (StringTable.M ());
			label.SetHorizontalInset ((nfloat)6);
			label.SetVerticalInset ((nfloat)3);
			m_label = label;
			ContentViewController = new NSViewController () { View = m_label};
			// Transient behaviour lets AppKit close the popover on interaction outside it.
			Behavior = NSPopoverBehavior.Transient;
		}

		public void ShowText(string text, NSView relativeView, CGRect relativeRect)
		{
			m_stringAttributes.Text (text);
			m_stringAttributes.Color (NSColor.Text);
			m_label.SetText ((NSAttributedString)m_stringAttributes.Build ());

			m_label.SizeToFitText ();
			// The content size is set from the fitted label before Show, so the popover matches
			// the text.
			ContentSize = m_label.Bounds.Size;

			Show (relativeRect, relativeView, NSRectEdge.MinYEdge);
			if (m_label.Window != null) {
				m_label.Window.AlphaValue = 1;
			}
		}
	}
}
