/*
 * Keeps one TimeGraphController per host listed by an Events.HostRegistry and stacks their views
 * vertically in a container that scrolls inside a flipped scroll view. Registry trace events are
 * handled on the main thread: controllers for hosts that have left are removed, controllers for
 * new hosts are created, subscribers are told about each change, and a layout pass is requested.
 * LoadView installs LayoutGraphs as the container's layout handler, so every layout pass sorts the
 * graphs, divides the scroll content height among them, and re-fits the enclosing window's split
 * view around the time slider and status bars. LoadView must run before anything else uses View.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Controls;
using CoreGraphics;
using Seldevel.Model;
using PingPlotter.Mac;
using a;
using AppShell;
using Seldevel.Settings;
using Seldevel.Controller;

namespace AlertLog.Views {
	public class TimeGraphListController : NSViewController {
		/// <summary>
		/// Keyed by host, so there is at most one graph per host; reconciliation compares the
		/// registry's hosts against these keys.
		/// </summary>
		private Dictionary<IHost, TimeGraphController> _timeGraphControllers = new Dictionary<IHost, TimeGraphController>();
		private TimeGraphContainer _view;
		private FlippedScrollView _scrollView;
		private Events.HostRegistry _summaryShim;
		private CommentActionHandler _commentRequestHandler;
		private Action<AlertCountChangedArgs> _graphToggledHandler;
		private ProgressHandler _graphSelectedHandler;
		/// <summary>
		/// When true, LayoutGraphs re-sorts by index in targetOrder after any position sort, so the
		/// custom order wins when both are on.
		/// </summary>
		public bool UseCustomOrder;
		public IList<Events.HostLatencyTracker> targetOrder = new List<Events.HostLatencyTracker>();
		/// <summary>
		/// Exposed as GetSortEnabled/SetSortEnabled; when true, graphs are ordered by their view
		/// model's position, and ScrollToHost derives offsets from that position.
		/// </summary>
		private bool _isSummaryFor = true;
		private readonly DisplaySettings _displaySettings;
		/// <summary>
		/// From the general settings' TimeGraphHeight; a value above 1 is the minimum height of
		/// each graph, which can make the content taller than the viewport.
		/// </summary>
		private int _graphMinHeight;

		[System.Reflection.ObfuscationAttribute(Exclude=true)]
		public new TimeGraphContainer View {
			get { return (TimeGraphContainer)base.View; }
			set { base.View = _view = value; }
		}

		public TimeGraphContainer GetView() { return _view; }

		public FlippedScrollView GetDocumentView() { return _scrollView; }

		private void SetDocumentView(FlippedScrollView scrollView) { _scrollView = scrollView; }

		/// <summary>
		/// Adds the handler without locking: it combines the handler into a snapshot and stores the
		/// result only if the field still holds that snapshot, otherwise it retries with the value
		/// another thread stored; the other Add/Remove methods use the same loop.
		/// </summary>
		public void AddCommentRequested(CommentActionHandler handler) {
			CommentActionHandler current = _commentRequestHandler;
			CommentActionHandler previous;
			do {
				previous = current;
				CommentActionHandler value = (CommentActionHandler)Delegate.Combine (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _commentRequestHandler, value, previous);
			}
			while (current != previous);
		}

		public void RemoveCommentRequested(CommentActionHandler handler) {
			CommentActionHandler current = _commentRequestHandler;
			CommentActionHandler previous;
			do {
				previous = current;
				CommentActionHandler value = (CommentActionHandler)Delegate.Remove (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _commentRequestHandler, value, previous);
			}
			while (current != previous);
		}

		public void AddGraphsChanged(Action<AlertCountChangedArgs> handler) {
			Action<AlertCountChangedArgs> current = _graphToggledHandler;
			Action<AlertCountChangedArgs> previous;
			do {
				previous = current;
				Action<AlertCountChangedArgs> value = (Action<AlertCountChangedArgs>)Delegate.Combine (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _graphToggledHandler, value, previous);
			}
			while (current != previous);
		}

		public void RemoveGraphsChanged(Action<AlertCountChangedArgs> handler) {
			Action<AlertCountChangedArgs> current = _graphToggledHandler;
			Action<AlertCountChangedArgs> previous;
			do {
				previous = current;
				Action<AlertCountChangedArgs> value = (Action<AlertCountChangedArgs>)Delegate.Remove (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _graphToggledHandler, value, previous);
			}
			while (current != previous);
		}

		public void AddGraphSelected(ProgressHandler handler) {
			var current = _graphSelectedHandler;
			ProgressHandler previous;
			do {
				previous = current;
				ProgressHandler value = (ProgressHandler)Delegate.Combine (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _graphSelectedHandler, value, previous);
			}
			while (current != previous);
		}

		public void RemoveGraphSelected(ProgressHandler handler) {
			ProgressHandler current = _graphSelectedHandler;
			ProgressHandler previous;
			do {
				previous = current;
				ProgressHandler value = (ProgressHandler)Delegate.Remove (previous, handler);
				current = System.Threading.Interlocked.CompareExchange (ref _graphSelectedHandler, value, previous);
			}
			while (current != previous);
		}

		public IEnumerable<TimeGraphController> GetTimeGraphs() {
			return _timeGraphControllers.Values;
		}

		public bool GetSortEnabled() { return _isSummaryFor; }

		public void SetSortEnabled(bool enabled) { _isSummaryFor = enabled; }

		/// <summary>
		/// Reads the initial minimum height here; later changes arrive through
		/// OnGeneralSettingsChanged.
		/// </summary>
		public TimeGraphListController(Events.HostRegistry context, DisplaySettings displaySettings) {
			_displaySettings = displaySettings;
			AppDelegate.GeneralSettings().Changed += OnGeneralSettingsChanged;
			_graphMinHeight = AppDelegate.GeneralSettings().TimeGraphHeight;
			_summaryShim = context;
			context.OnTrace += OnTimeGraphsChanged;
		}

		/// <summary>
		/// The faint background is black at 3% alpha; the container becomes the scroll view's
		/// document so graphs taller than the viewport can be scrolled.
		/// </summary>
		public override void LoadView() {
			View = new TimeGraphContainer ();
			View.SetLayoutHandler(LayoutGraphs);
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.FromHsba(0.0f, 0.0f, 0.0f, 0.03f).CGColor;
			SetDocumentView(new FlippedScrollView ());
			GetDocumentView().DocumentView = View;
		}

		public void LayoutGraphs() {
			var window = View.Window?.ContentView as BaseTraceWindowContentView;
			var scrollContentSize = GetDocumentView().ContentSize;
			var controllers = _timeGraphControllers.Values.ToArray ();
			// Sorts by position first; the custom-order sort below runs afterwards, so it decides
			// the final order when both flags are set.
			if (_isSummaryFor) {
				Array.Sort (controllers, (first, second) => first.TimeGraphVM.GetPosition() - second.TimeGraphVM.GetPosition());
			}
			if (UseCustomOrder) {
				Array.Sort (controllers, new Comparison<TimeGraphController>(CompareByTargetOrder));
			}
			nfloat offset = 0.0f;
			for (var i = 0; i < controllers.Length; i++) {
				var graphView = controllers [i].View;
				// here you go, pixel-alignment, il miglior fabbro!
				var aligned = Math.Round ((i + 1) * (scrollContentSize.Height / controllers.Length));
				var length = aligned - offset;
				// With a minimum of 120 and height 100 for 3 graphs, aligned minus offset turns
				// negative after the first graph, so each graph gets 120 and offset ends at 360.
				if (_graphMinHeight > 1) {
					length = Math.Max(_graphMinHeight, length);
				}
				graphView.Frame = new CGRect (0, offset, scrollContentSize.Width, length);
				offset = graphView.Frame.Bottom;
			}
			// When the graphs overflow by more than a pixel, the container is grown to their total
			// height by the final SetFrameSize; in summary mode the view also scrolls to the
			// bottom.
			if (offset - scrollContentSize.Height > 1.0) {
				scrollContentSize.Height = offset;
				if (_summaryShim.IsSummary) {
					View.ScrollPoint (new CGPoint (0, View.Bounds.Bottom));
				}
			}

			// The slider is 30 high and is re-added above the other subviews so that it stays on
			// top; the split view is shifted up by 30 for each visible strip: 60 with slider and
			// status bar, 30 with one of them, 0 with neither.
			if (window?.TimeSliderView != null) {
				window.TimeSliderView.SetFrameSize(new CGSize(scrollContentSize.Width, 30));
				window.TimeSliderView.RemoveFromSuperviewWithoutNeedingDisplay ();
				window.AddSubview (window.TimeSliderView, NSWindowOrderingMode.Above, window);
				// if there's viewable banner / status bar then adjust frame for yet another embedded splitview
				if (window.MaintenanceStatusBar != null || window.CloudConnectStatusBar != null) {
					if (!window.TimeSliderView.Hidden) {
						window.UserAlertSplitView.SetFrameOrigin(new CGPoint(0, 60));
						window.UserAlertSplitView.SetFrameSize(new CGSize(window.Bounds.Width, window.Bounds.Height - 60));
					} else {
						window.UserAlertSplitView.SetFrameOrigin(new CGPoint(0, 30));
						window.UserAlertSplitView.SetFrameSize(new CGSize(window.Bounds.Width, window.Bounds.Height - 30));
					}
				} else if (!window.TimeSliderView.Hidden) {
					window.UserAlertSplitView.SetFrameOrigin(new CGPoint(0, 30));
					window.UserAlertSplitView.SetFrameSize(new CGSize(window.Bounds.Width, window.Bounds.Height - 30));
				} else {
					window.UserAlertSplitView.SetFrameOrigin(new CGPoint(0, 0));
					window.UserAlertSplitView.SetFrameSize(new CGSize(window.Bounds.Width, window.Bounds.Height));
				}
			} else if (window?.MaintenanceStatusBar != null || window?.CloudConnectStatusBar != null) {
				window.UserAlertSplitView.SetFrameOrigin (new CGPoint (0, 30));
				window.UserAlertSplitView.SetFrameSize (new CGSize (window.Bounds.Width, window.Bounds.Height - 30));
			} else {
				window?.UserAlertSplitView.SetFrameOrigin (new CGPoint (0, 0));
				window?.UserAlertSplitView.SetFrameSize (new CGSize (window.Bounds.Width, window.Bounds.Height));
			}
			View.SetFrameSize (scrollContentSize);
		}

		/// <summary>
		/// The work is queued to the main thread because it changes views and the dictionary.
		/// Controllers whose host is no longer in the registry are detached, announced with Added
		/// false, and unsubscribed from position and comment events.
		/// </summary>
		void OnTimeGraphsChanged(Events.RegistryEventArgs change) {
			BeginInvokeOnMainThread (delegate {
				var targets = _summaryShim.GetAll ();
				foreach (var item in _timeGraphControllers.Where(c => !targets.Any(tgvm => tgvm.GetHost2() == c.Key)).ToList()) {
					_timeGraphControllers.Remove(item.Key);
					item.Value.View.RemoveFromSuperview();
					var removedHandler = _graphToggledHandler;
					if (removedHandler != null) {
						var removedArgs = new AlertCountChangedArgs();
						removedArgs.Added = false;
						removedArgs.Controller = item.Value;
						removedHandler(removedArgs);
					}
					item.Value.TimeGraphVM.RemovePositionChanged (OnGraphChanged);
					item.Value.UpdateCommentRequest -= OnUpdateCommentRequest;
				}

				TimeGraphController newController = null;
				foreach (var tgvm in targets.Where(tgvm => !_timeGraphControllers.ContainsKey(tgvm.GetHost2()))) {
					// Display settings come from the stored client configuration for the
					// collector's configuration ID.
					var controller = new TimeGraphController(tgvm, AppDelegate.SettingsStore().GetClientConfiguration(tgvm.GetCollector().GetConfigurationID()).DisplaySettings);
					View.AddSubview(controller.View);
					var addedHandler = _graphToggledHandler;
					if (addedHandler != null) {
						var addedArgs = new AlertCountChangedArgs();
						addedArgs.Added = true;
						addedArgs.Controller = controller;
						addedHandler(addedArgs);
					}
					// The initial size is an even share of the container; the layout pass at the
					// end restacks it.
					controller.View.SetFrameSize(new CGSize(View.Bounds.Width, View.Bounds.Height / targets.Length));
					controller.View.Layout();
					controller.UpdateCommentRequest += OnUpdateCommentRequest;
					controller.TimeGraphSelected += OnTimeGraphSelected;
					tgvm.SignalWorker();
					tgvm.AddPositionChanged(OnGraphChanged);
					_timeGraphControllers.Add(tgvm.GetHost2(), controller);
					controller.ForSummary = _summaryShim.IsSummary;
					// Only the last controller created is kept, and it is activated only when the
					// event asks for activation and its tracker has the same host.
					newController = controller;
				}

				if (newController != null && change.Activated && (change.Tracker.GetHost2() == newController.TimeGraphVM.GetHost2())) {
					newController.TimeGraphVM.SetIsActive(true);
				}

				var splitViewController = (View.Window?.ContentView as BaseTraceWindowContentView);
				if (splitViewController?.TimeSliderView != null) {
					// The slider is hidden whenever the registry is empty.
					splitViewController.TimeSliderView.Hidden = !targets.Any();
				}
				// A container layout pass runs LayoutGraphs through the handler set in LoadView.
				View.Layout();
			});
		}

		void OnUpdateCommentRequest(ICollector collector, IComment comment, CommentAction action) {
			_commentRequestHandler?.Invoke(collector, comment, action);
		}

		/// <summary>
		/// Returns early when each graph's even share exceeds the minimum height. Otherwise the top
		/// is (position - 1) × minimum height in sorted summary mode, or array index × minimum
		/// height; position 3 with minimum 120 gives 240. It scrolls only when that top lies
		/// outside the visible rect.
		/// </summary>
		internal void ScrollToHost(IHost host, ICollector collector) {
			if (View.Bounds.Height / _summaryShim.GetAll().Count() > _graphMinHeight) {
				return;
			}
			var controllers = _timeGraphControllers.Values.ToArray ();
			for (var i = 0; i < controllers.Length; i++) {
				var controller = controllers [i];
				if (controller.TimeGraphVM.GetHost2().Equals(host) && controller.TimeGraphVM.GetCollector().CollectorID.Equals(collector.CollectorID)) {
					int top = _isSummaryFor && _summaryShim.IsSummary ? (controller.TimeGraphVM.GetPosition() - 1) * _graphMinHeight : i * _graphMinHeight;
					if (top > View.VisibleRect().Bottom || top < View.VisibleRect().Top) {
						View.ScrollPoint (new CGPoint (0, top));
					}
				}
			}
		}

		/// <summary>
		/// Any graph's position change restacks all graphs on the main thread.
		/// </summary>
		void OnGraphChanged(object sender, ushort value) {
			BeginInvokeOnMainThread (delegate {
				LayoutGraphs ();
			});
		}

		void OnTimeGraphSelected(string name, int index) {
			_graphSelectedHandler?.Invoke(name, index);
		}

		/// <summary>
		/// Reads the store once per configuration ID, so graphs that share a configuration copy
		/// from the same settings object.
		/// </summary>
		public void SyncDisplaySettings() { // applies all settings to all graphs - useful for consistency across clients and new-client sync
			var defaults = new Dictionary<string, DisplaySettings>();
			foreach (var tgc in _timeGraphControllers.Values) {
				var configuration = tgc.TimeGraphVM.GetCollector().GetConfigurationID();
				if (!defaults.ContainsKey (configuration)) {
					defaults [configuration] = AppDelegate.SettingsStore ().GetClientConfiguration (configuration).DisplaySettings;
				}
				tgc.DisplaySettings.CopyFrom (defaults [configuration]);
			}
		}

		/// <summary>
		/// The new height takes effect through the layout pass requested here.
		/// </summary>
		void OnGeneralSettingsChanged(GeneralSettings settings) {
			_graphMinHeight = settings.TimeGraphHeight;
			View.Layout();
		}

		/// <summary>
		/// Orders by index in targetOrder; a view model missing from the list gets -1 and sorts
		/// ahead of the listed ones.
		/// </summary>
		int CompareByTargetOrder(TimeGraphController first, TimeGraphController second) {
			return targetOrder.IndexOf(first.TimeGraphVM).CompareTo(targetOrder.IndexOf(second.TimeGraphVM));
		}
	}
}
