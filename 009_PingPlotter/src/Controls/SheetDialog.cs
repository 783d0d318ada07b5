/*
 * Hosts a content view in a window and returns the user's choice through a task. With no parent
 * window the window runs as an app-modal session; with a parent it runs as a sheet on that window.
 * ShowAsync creates a fresh completion source, has the wrapper wire its buttons to it, shows the
 * window if it is not already running, then waits for either a choice or cancellation of
 * CancelSource. Close runs on the main thread, raises Dismissed, ends the modal session or the
 * sheet, and hides the window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlertLog.Views;
using AppKit;
using AppShell;
using Foundation;
using PingPlotter.Mac;

namespace Controls
{
	public class SheetDialog<T>
	{
		CancellationTokenSource _cancelSource;
		public CancellationTokenSource CancelSource {
			get { return _cancelSource; }
			private set { _cancelSource = value; }
		}
		
		NSWindow _sheetWindow;
		public NSWindow SheetWindow {
			get { return _sheetWindow; }
			private set { _sheetWindow = value; }
		}
		
		NSView _contentView;
		public NSView ContentView {
			get { return _contentView; }
			private set { _contentView = value; }
		}
		
		NSWindow _parentWindow;
		bool _isRunning;
		public bool IsRunning {
			get { return _isRunning; }
			private set { _isRunning = value; }
		}
		
		bool _isModal;
		public bool IsModal {
			get { return _isModal; }
			private set { _isModal = value; }
		}
		
		public string Title {
			get {
				// The wrapper's title view is read and written as NSText.
				return ((NSText)_contentViewWrapper.TitleView).Value;
			}
			set {
				((NSText)_contentViewWrapper.TitleView).Value = value;
			}
		}
		
		CustomSheetContentViewWrapper _contentViewWrapper;
		TaskCompletionSource<T> _taskCompletionSource;
		/// <summary>
		/// Handle from BeginModalSession, kept so Close can end that same session.
		/// </summary>
		nint _modalResponse;
		
		public event Action Dismissed;
		
		#region ConstructorsAndActionSetters
		public SheetDialog(NSView alertView, string title = "") : this(null, alertView, title)
		{
		}
		
		public SheetDialog(NSWindow parentWindow, NSView alertView, string title = "")
		{
			// A null parent selects the standalone modal path, which fixes both the window style
			// and how the dialog is shown and closed.
			IsModal = parentWindow == null;
			
			_parentWindow = parentWindow;
			
			ContentView = alertView;
			
			_contentViewWrapper = new CustomSheetContentViewWrapper(alertView, title);
			_contentViewWrapper.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			
			// The window is sized to the wrapper's frame as it is at construction.
			var size = new CoreGraphics.CGRect(0, 
			                                   0, 
			                                   _contentViewWrapper.Frame.Width,
			                                   _contentViewWrapper.Frame.Height);
			
			SheetWindow = new KeyViewLoopWindow(size, IsModal ? NSWindowStyle.Titled : NSWindowStyle.DocModal);		
		
			if (IsModal) {
				// A standalone modal window shows the bundle version in its title bar.
				SheetWindow.Title = AppDelegate.BundleVersion();
			}
			
			SheetWindow.ContentView = _contentViewWrapper;
		}
		
		void AddModal()
		{
			IsRunning = true;
			// IsRunning is set first; SheetActionIfModal is the action passed in, and it begins
			// the session and stores its handle.
			WindowPlacement.RunAndRestorePlacement(SheetWindow, SheetActionIfModal);
		}
		
		void AddSheet()
		{
			IsRunning = true;
			NSApplication.SharedApplication.BeginSheet(SheetWindow, _parentWindow);
		}
		
		public void Close()
		{
			// Calls from other threads are re-posted to the main thread and return at once, so the
			// closing steps below run only there.
			if (!NSThread.IsMain) {
				AppDelegate.Instance().BeginInvokeOnMainThread(Close);
				return;
			}
			IsRunning = false;
			Dismissed?.Invoke();
			
			if (IsModal) {
				NSApplication.SharedApplication.EndModalSession(_modalResponse);
				SheetWindow.OrderOut(SheetWindow);
				return;
			}
			
			NSApplication.SharedApplication.EndSheet(SheetWindow);
			SheetWindow.OrderOut(SheetWindow);
		}
		
		public void SetResult(T theChoice)
		{
			// TrySetResult ignores any result after the first, so only the first choice counts. It
			// needs ShowAsync to have run first, because that is where the source is created.
			_taskCompletionSource.TrySetResult(theChoice);
		}
		#endregion
		
		/* Anything we need to know about the alert result should be manually handled in alert,
		 * since there's not really a feasible way to universalize checking
		 * values of custom alerts 
		 * */
		public async Task<T> ShowAsync(string text, bool dismisses, params NamedValue<T>[] buttons)
		{
			// A fresh source on each call keeps an earlier result out of this wait; the buttons
			// are rebound to it on the next line.
			_taskCompletionSource = new TaskCompletionSource<T>();
			CancelSource = new CancellationTokenSource();
			
			_contentViewWrapper.SetupButtons<T>(_taskCompletionSource, text, buttons);
			
			// A dialog that is already showing is not shown again, so after a call with dismisses
			// false, another ShowAsync replaces the text and buttons in place.
			if (!IsRunning) {
				if (IsModal) {
					AddModal();
				} else {
					AddSheet();
				}
			}
			
			Task completedTask = null, 
				canceledTask = null;
			var token = CancelSource.Token;
			
			if (!token.IsCancellationRequested) {
				//This allows for everything within the dialog to work, but still be cancellable
				TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
				// Cancelling the token completes this helper task, which wakes WhenAny even though
				// the dialog's own task has not finished.
				token.Register(() => tcs.TrySetResult(null));
				canceledTask = tcs.Task;
				completedTask = await Task.WhenAny(_taskCompletionSource.Task, canceledTask);
			}
			
			// This branch also runs when both tasks are still null, because the token was already
			// cancelled. It closes the dialog, marks the result canceled and throws
			// OperationCanceledException.
			if (completedTask == canceledTask) {
				Close();
				_taskCompletionSource.TrySetCanceled();
				token.ThrowIfCancellationRequested();
			} else if (completedTask == _taskCompletionSource.Task && _taskCompletionSource.Task.IsCanceled) {
				Close();
			} else if (dismisses) {
				Close();
			}
			
			// Cancelling here only fires the registration above, because the wait has already
			// ended.
			if (dismisses) {
				CancelSource.Cancel();
			}
			
			// Returns the chosen value, or rethrows cancellation if a button cancelled the source.
			return await _taskCompletionSource.Task;
		}
		
		void SheetActionIfModal()
		{
			_modalResponse = NSApplication.SharedApplication.BeginModalSession(SheetWindow);
		}
	}
}
