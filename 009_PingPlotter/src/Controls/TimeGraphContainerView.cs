/*
 * Lays out the graph's child views around a padded plot area and turns mouse, trackpad and scroll
 * input into changes of the displayed time window. The data source holds the window length and its
 * end time, which is read through GetStartTime and written with SetStartTime. Zoom, pan and drag
 * each compute a new end, pass it through ClampToWindow, store it, then raise the zoomed or
 * dragged callback. TimeAtPoint and XAtTime convert between a time and an x inside the plot area,
 * and child views such as the comment markers rely on them. Layout dereferences every child view,
 * so all of them and FocusView must be set first.
 */
using System;
using System.Reflection;
using AppKit;
using CoreGraphics;
using a;
using AlertLog.Views;
using AppShell;
using Menus;
using PingPlotter.Mac;

namespace Controls
{
	public class TimeGraphContainerView : NSView
	{
		/// <summary>
		/// Vertical space, in points, between the jitter guide and the plot area below it.
		/// </summary>
		public const float JitterGap = 6f;

		Events.HostLatencyTracker dataSource;
		GraphLabelView hoverLayer;
		JitterGraphView gridModel;
		TimeGraphHoverView ruler;
		QuickLiveScrollButton scrollbar;
		LatencyGraphView overlay;
		CommentMarkerView commentMarkers;
		TimeGraphPlotView timeScale;
		readonly Assets.LatencyGraph graphBacking;
		/// <summary>
		/// True from MouseDown until MouseUp; while it is set, the scroll wheel zooms instead of
		/// panning.
		/// </summary>
		bool zoomEnabled;
		bool dragActive;
		bool middleButtonDown;
		/// <summary>
		/// Time under the last right-click or context-menu click, read back through GetPointerTime.
		/// </summary>
		DateTime pointerTime;
		double pendingOffset;

		Action zoomChanged;
		Action scrollMoved;
		Action<DateTime> dateDoubleClicked;
		Action<DateTime> dateRightClicked;
		Action mouseDownClicked;

		public override bool IsFlipped => true;

		public Events.HostLatencyTracker GetDataSource ()
		{
			return dataSource;
		}

		public void SetDataSource (Events.HostLatencyTracker value)
		{
			dataSource = value;
		}

		public GraphLabelView GetHoverLayer ()
		{
			return hoverLayer;
		}

		public void SetHoverLayer (GraphLabelView value)
		{
			hoverLayer = value;
		}

		public JitterGraphView GetGridModel ()
		{
			return gridModel;
		}

		public void SetGridModel (JitterGraphView value)
		{
			gridModel = value;
		}

		public TimeGraphHoverView GetRuler ()
		{
			return ruler;
		}

		public void SetRuler (TimeGraphHoverView value)
		{
			ruler = value;
		}

		public QuickLiveScrollButton GetScrollbar ()
		{
			return scrollbar;
		}

		public void SetScrollbar (QuickLiveScrollButton value)
		{
			scrollbar = value;
		}

		[Obfuscation(Exclude = true)]
		public TimeGraphFocusView FocusView { get; set; }

		public LatencyGraphView GetOverlay ()
		{
			return overlay;
		}

		public void SetOverlay (LatencyGraphView value)
		{
			overlay = value;
		}

		public CommentMarkerView GetCommentMarkers ()
		{
			return commentMarkers;
		}

		public void SetCommentMarkers (CommentMarkerView value)
		{
			commentMarkers = value;
		}

		public TimeGraphPlotView GetTimeScale ()
		{
			return timeScale;
		}

		public void SetTimeScale (TimeGraphPlotView value)
		{
			timeScale = value;
		}

		public bool IsZoomEnabled ()
		{
			return zoomEnabled;
		}

		public bool IsDragActive ()
		{
			return dragActive;
		}

		public bool IsMiddleButtonDown ()
		{
			return middleButtonDown;
		}

		public void AddZoomed (Action handler)
		{
			zoomChanged += handler;
		}

		public void RemoveZoomed (Action handler)
		{
			zoomChanged -= handler;
		}

		public void AddDragged (Action handler)
		{
			scrollMoved += handler;
		}

		public void RemoveDragged (Action handler)
		{
			scrollMoved -= handler;
		}

		public void AddDateDoubleClicked (Action<DateTime> handler)
		{
			dateDoubleClicked += handler;
		}

		public void RemoveDateDoubleClicked (Action<DateTime> handler)
		{
			dateDoubleClicked -= handler;
		}

		public void AddDateRightClicked (Action<DateTime> handler)
		{
			dateRightClicked += handler;
		}

		public void RemoveDateRightClicked (Action<DateTime> handler)
		{
			dateRightClicked -= handler;
		}

		public void AddMouseDownClicked (Action handler)
		{
			mouseDownClicked += handler;
		}

		public void RemoveMouseDownClicked (Action handler)
		{
			mouseDownClicked -= handler;
		}

		/// <summary>
		/// This view is flipped and window coordinates are not, so the ruler's bottom edge maps to
		/// the smaller window y; ScrollWheel handles only events strictly between these corners.
		/// </summary>
		CGPoint ScrollAreaMin {
			get { return ConvertPointToView (new CGPoint (GetRuler ().Frame.Left, GetRuler ().Frame.Bottom), null); }
		}

		CGPoint ScrollAreaMax {
			get { return ConvertPointToView (new CGPoint (GetRuler ().Frame.Right, GetRuler ().Frame.Top), null); }
		}

		/// <summary>
		/// Space around the plot area; the bottom padding holds the comment marker strip.
		/// </summary>
		public Margins padding = new Margins {
			Top = 16,
			Left = 30,
			Bottom = 16,
			Right = 20
		};

		public TimeGraphContainerView (Events.HostLatencyTracker dataSource, Assets.LatencyGraph graphBacking)
		{
			SetDataSource (dataSource);
			this.graphBacking = graphBacking;
			CanDrawConcurrently = true;
		}

		public void ClearSubviews ()
		{
			// Each subview is only marked for redisplay; none are removed.
			foreach (var view in Subviews) {
				ViewExtensions.MarkNeedsDisplay (view);
			}
		}

		public override void Layout ()
		{
			graphBacking.UpdateHeight (Bounds.Height);
			
			var graphFrame = GetPlotArea ();

			// When the display predicate holds, the jitter guide is shown above the plot; the
			// worker is signalled only when the guide changes from hidden to shown.
			var hasStackedGraphs = GetDataSource ().EvaluateDisplayPredicate ();
			
			if (GetGridModel ().ShowGuide != hasStackedGraphs) {
				GetGridModel ().ShowGuide = hasStackedGraphs;
				if (hasStackedGraphs) {
					GetDataSource ().SignalWorker ();
				}
			}
			
			// The guide sits at the top padding and collapses to zero height when hidden, matching
			// the offset that GetPlotArea applies.
			GetGridModel ().Frame = new CGRect (graphFrame.X, Bounds.Y + padding.Top, graphFrame.Width, GetGridModel ().ShowGuide ? graphBacking.settings.JitterGraphHeight : 0);
			// Resolution is the plot width times the span factor, rounded: 350 points at factor 2
			// gives 700.
			GetDataSource ().SetResolution ((int)Math.Round (graphFrame.Width * graphBacking.GetSpanProvider ().Invoke ()));

			FocusView.Frame = graphFrame;
			
			GetHoverLayer ().Frame = graphFrame;
			GetRuler ().Frame = graphFrame;
			
			// Scrollbar height is the plot height less 12, capped at 60 and never below 15, so a
			// 50-point plot gives 38 and a 20-point plot gives 15. The scrollbar is 10 wide, inset
			// 6 from the plot's right edge and vertically centred.
			var hoverDetailFrameHeight = Math.Min (60, graphFrame.Height - 12);
			hoverDetailFrameHeight = Math.Max (hoverDetailFrameHeight, 15);
			GetScrollbar ().Frame = new CGRect (
				graphFrame.Right - 10 - 6,
				graphFrame.GetMidY () - hoverDetailFrameHeight / 2,
				10,
				hoverDetailFrameHeight
			);
			
			// Comment markers fill the bottom padding directly under the plot and share its x and
			// width, so XAtTime values line up.
			GetCommentMarkers ().Frame = new CGRect (graphFrame.X, graphFrame.Bottom, graphFrame.Width, padding.Bottom);

			GetOverlay ().Frame = Bounds;
			GetTimeScale ().Frame = Bounds;
		}
		
		/// <summary>
		/// With 400x300 bounds and no guide, the plot sits at (30,16) and measures 350x268; with a
		/// guide of height 40, its top moves down by 46 and its height drops to 222.
		/// </summary>
		public CGRect GetPlotArea ()
		{
			nfloat stackedHostsHeight = 0;
			if (GetDataSource ().EvaluateDisplayPredicate ()) {
				stackedHostsHeight = (nfloat)(graphBacking.settings.JitterGraphHeight + JitterGap);
			}
			return new CGRect (
				Bounds.X + padding.Left,
				Bounds.Y + padding.Top + stackedHostsHeight,
				Bounds.Width - padding.Left - padding.Right,
				Bounds.Height - padding.Top - padding.Bottom - stackedHostsHeight
			);
		}
		
		public override void OtherMouseDown (NSEvent theEvent)
		{
			// Button number 2 is the middle button; holding it makes the scroll wheel zoom.
			if ((int)theEvent.ButtonNumber == 2) {
				NSCursor.ResizeLeftRightCursor.Set ();
				middleButtonDown = true;
			}
		}

		public override void OtherMouseUp (NSEvent theEvent)
		{
			if ((int)theEvent.ButtonNumber == 2) {
				NSCursor.ArrowCursor.Set ();
				middleButtonDown = false;
			}
		}

		public override void OtherMouseDragged (NSEvent theEvent)
		{
		}

		/// <summary>
		/// Limits the window to at least 5 seconds and at most 10 minutes; the maximum rises to 2
		/// days in standard mode and 7 days in pro mode.
		/// </summary>
		private TimeSpan ClampZoomInterval (TimeSpan interval)
		{
			var maxInterval = TimeSpan.FromMinutes (10);

			if (AppDelegate.CurrentLicense ().IsStdMode ()) {
				maxInterval = TimeSpan.FromDays (2);
			} else if (AppDelegate.CurrentLicense ().IsProMode ()) {
				maxInterval = TimeSpan.FromDays (7);

			}
			if (interval.TotalSeconds < 5) {
				interval = TimeSpan.FromSeconds (5);
			} else if (interval > maxInterval) {
				interval = maxInterval;
			}
			return interval;
		}
		
		public override void MagnifyWithEvent (NSEvent e)
		{
			// Magnification scales the window before clamping: 0.5 halves it and -0.5 grows it by
			// half.
			var nextInterval = ClampZoomInterval (TimeSpan.FromMilliseconds (GetDataSource ().GetWindow ().TotalMilliseconds * (double)(1 - e.Magnification)));
			var locationX = GetHoverLayer ().ConvertPointFromView (e.LocationInWindow, null).X;
			// scrollOffset is the fraction of the window between the pointer and the right edge.
			// t1 is the time under the pointer, and t2 is the new end that keeps t1 at the same x.
			// With a 60 s window, the pointer at 25% (offset 0.75) and a zoom to 40 s, t1 is the
			// end minus 45 s and the new end is t1 plus 30 s.
			var scrollOffset = 1 - locationX / GetPlotArea ().Width;
			
			var t1 = GetDataSource ().GetStartTime () - TimeSpan.FromMilliseconds (scrollOffset * GetDataSource ().GetWindow ().TotalMilliseconds);
			var t2 = t1 + TimeSpan.FromMilliseconds (nextInterval.TotalMilliseconds * scrollOffset);
			t2 = ClampToWindow (t2);
			GetDataSource ().SetWindow (nextInterval);
			GetDataSource ().SetStartTime (t2);
			// zoomChanged is invoked without a null check, so a handler must be registered through
			// AddZoomed.
			zoomChanged ();
		}

		public override void ScrollWheel (NSEvent theEvent)
		{
			var cgLocationInWindow = theEvent.LocationInWindow;
			// Events outside the ruler area go to the superclass unchanged.
			if (cgLocationInWindow.X <= ScrollAreaMin.X || cgLocationInWindow.X >= ScrollAreaMax.X ||
				 cgLocationInWindow.Y <= ScrollAreaMin.Y || cgLocationInWindow.Y >= ScrollAreaMax.Y) {
				base.ScrollWheel (theEvent);
				return;
			}
			// Scrolling zooms while the middle button or the primary button is held, or while
			// Option is pressed.
			if (IsMiddleButtonDown () || IsZoomEnabled () || theEvent.ModifierFlags.HasFlag (NSEventModifierMask.AlternateKeyMask)) {
				TimeSpan skipInterval;
				if (theEvent.HasPreciseScrollingDeltas) {
					// Trackpad deltas change the window by five pixels' worth of time per point: a
					// 60000 ms window over a 600-point strip changes by 500 ms per point. Wheel
					// deltas change it by DeltaY/30 of the window.
					skipInterval = TimeSpan.FromMilliseconds (
						GetDataSource ().GetWindow ().TotalMilliseconds * 5d / (double)GetCommentMarkers ().Frame.Width * theEvent.ScrollingDeltaY
					);
				} else {
					skipInterval = TimeSpan.FromMilliseconds (GetDataSource ().GetWindow ().TotalMilliseconds * (theEvent.DeltaY / 30));
				}
				
				var nextInterval = ClampZoomInterval (GetDataSource ().GetWindow () - skipInterval);
				var locationX = GetHoverLayer ().ConvertPointFromView (theEvent.LocationInWindow, null).X;
				var scrollOffset = 1 - locationX / GetPlotArea ().Width;
				
				var t1 = GetDataSource ().GetStartTime () - TimeSpan.FromMilliseconds (scrollOffset * GetDataSource ().GetWindow ().TotalMilliseconds);
				var t2 = t1 + TimeSpan.FromMilliseconds (nextInterval.TotalMilliseconds * scrollOffset);
				t2 = ClampToWindow (t2);
				GetDataSource ().SetWindow (nextInterval);
				GetDataSource ().SetStartTime (t2);
				zoomChanged ();
				return;
			}
			var X = theEvent.ScrollingDeltaX;
			if (X < 0)
				X = -X;
			var Y = theEvent.ScrollingDeltaY;
			if (Y < 0)
				Y = -Y;
			// Mostly vertical trackpad gestures pass to the superclass, so only horizontal swipes
			// pan.
			if (theEvent.HasPreciseScrollingDeltas && X < Y) {
				base.ScrollWheel (theEvent);
				return;
			}
			double deltaTime;
			if (theEvent.HasPreciseScrollingDeltas) {
				// A trackpad pan shifts the end by one pixel's worth of time per point of
				// horizontal delta, with the sign reversed; a wheel shifts it by DeltaY/30 of the
				// window.
				deltaTime = GetDataSource ().GetWindow ().TotalMilliseconds / GetCommentMarkers ().Frame.Width * (-theEvent.ScrollingDeltaX);
			} else {
				deltaTime = GetDataSource ().GetWindow ().TotalMilliseconds * (theEvent.DeltaY / 30);
			}
			var nextEndDate = GetDataSource ().GetStartTime ().AddMilliseconds (deltaTime);
			GetDataSource ().SetStartTime (ClampToWindow (nextEndDate));
			scrollMoved ();
		}
		
		public DateTime GetPointerTime ()
		{
			return pointerTime;
		}

		public double GetPendingOffset ()
		{
			return pendingOffset;
		}
		
		public override void RightMouseDown (NSEvent theEvent)
		{
			// The click time is stored before dateRightClicked is raised, so handlers can also
			// read it through GetPointerTime.
			pointerTime = TimeAtPoint (theEvent.LocationInWindow);
			
			dateRightClicked (GetPointerTime ());
			
			base.RightMouseDown (theEvent);
		}
		
		public override void MouseDown (NSEvent theEvent)
		{
			mouseDownClicked?.Invoke ();

			zoomEnabled = true;
			// Starting x for drag deltas, taken in superview coordinates, the same space
			// MouseDragged uses.
			lastMouseDownPosition = Superview.ConvertPointFromView (theEvent.LocationInWindow, null).X;
			
			// Option-click opens the view's own menu as a context menu.
			if (MenuForEvent (theEvent) == Menu && theEvent.ModifierFlags.HasFlag (NSEventModifierMask.AlternateKeyMask)) {
				ShowContextMenu (theEvent);
			}
		}
		
		public void ShowContextMenu (NSEvent theEvent)
		{
			pointerTime = TimeAtPoint (theEvent.LocationInWindow);
			
			dateRightClicked (GetPointerTime ());

			NSMenu.PopUpContextMenu (Menu, theEvent, this);
		}

		public override void MouseUp (NSEvent theEvent)
		{
			zoomEnabled = false;
			NSCursor.ArrowCursor.Set ();
			
			if (theEvent.ClickCount == 2) {
				var t = TimeAtPoint (theEvent.LocationInWindow);
				dateDoubleClicked (t);
			}
		}
		
		public DateTime TimeAtPoint (CGPoint p)
		{
			nfloat d;
			return TimeAtPoint (p, out d);
		}

		/// <summary>
		/// normalizedOffset is x over the plot width, measured in the hover layer, whose frame is
		/// the plot area: at x 175 of 350, with a 60 s window starting at S, the result is S plus
		/// 30 s.
		/// </summary>
		DateTime TimeAtPoint (CGPoint p, out nfloat normalizedOffset)
		{
			var x = GetHoverLayer ().ConvertPointFromView (p, null).X;
			normalizedOffset = x / GetPlotArea ().Width;
			var time = GetDataSource ().GetWindowStart ();
			return time.AddMilliseconds (GetDataSource ().GetWindow ().TotalMilliseconds * normalizedOffset);
		}
		
		public nfloat XAtTime (DateTime d)
		{
			var delta = d - GetDataSource ().GetWindowStart ();
			
			// Times after the window end are pinned to the right edge, and earlier times give a
			// negative x; the result is relative to the plot area's left edge.
			var offset = (float)(delta.TotalMinutes / GetDataSource ().GetWindow ().TotalMinutes);
			if (offset > 1) {
				offset = 1;
			}
			return (nfloat)offset * GetPlotArea ().Width;
		}

		nfloat lastMouseDownPosition;
		
		public override void MouseDragged (NSEvent theEvent)
		{
			NSCursor.ClosedHandCursor.Set ();
			var mouseX = Superview.ConvertPointFromView (theEvent.LocationInWindow, null).X;
			// delta is the previous x minus the current x, so dragging right by 10 points on a
			// 500-point plot with a 60 s window moves the end 1.2 s earlier.
			var delta = lastMouseDownPosition - mouseX;
			lastMouseDownPosition = mouseX;
			
			var normalizedDelta = delta / GetPlotArea ().Width;
			
			var nextEndDate = GetDataSource ().GetStartTime ().AddMilliseconds (GetDataSource ().GetWindow ().TotalMilliseconds * normalizedDelta);
			GetDataSource ().SetStartTime (ClampToWindow (nextEndDate));

			scrollMoved ();
		}
		
		/// <summary>
		/// date is a window end. The start may reach back to 20% of a window before the earliest
		/// data, so with a 10-minute window the end is at least the earliest time plus 8 minutes.
		/// The end is capped at the latest time unless that is DateTime.MinValue.
		/// </summary>
		public DateTime ClampToWindow (DateTime date)
		{
			var begin = date - GetDataSource ().GetWindow ();
			// make sure that the beginning 20% border is visible
			var delta = (long)(GetDataSource ().GetWindow ().Ticks * 0.2f);
			var minDate = GetDataSource ().GetEarliestTime ().AddTicks (-delta);
			if (begin < minDate) {
				date = minDate + GetDataSource ().GetWindow ();
			}
			if (date > GetDataSource ().GetLatestTime () && GetDataSource ().GetLatestTime () != DateTime.MinValue) {
				date = GetDataSource ().GetLatestTime ();
			}
			return date;
		}
	}
}
