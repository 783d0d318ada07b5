/*
 * Builds a session list view from a new SessionManagerController, puts it in a scroll view inside
 * a ModalWindow, and binds four menu labels to controller methods. Loading of sessions starts
 * before the window is shown. If loading faults, the error is reported, then loading is cancelled
 * and the window refreshed on the main thread. Closing the window cancels any loading still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using App.Platform;

namespace AppUi
{
	/// <summary>
	/// Opens the session manager window.
	/// </summary>
	public static class PanelLauncher
	{
		/// <summary>
		/// Presents the session manager as a modal window.
		/// </summary>
		/// <param name="parentWindow">Parent window, if applicable</param>
		public static void Show(NSWindow parentWindow=null)
		{
			// A parent window that is not visible is dropped and treated as if none were passed.
			if (parentWindow != null && !parentWindow.IsVisible)
			{
				parentWindow = null;
			}
			SessionManagerController controller = new SessionManagerController();
			CGRect scrollViewFrame = new CGRect(0, 0, 870, 400);
			NSScrollView scrollView = new NSScrollView(scrollViewFrame);
			scrollView.BackgroundColor = NSColor.Clear;
			scrollView.DrawsBackground = false;
			scrollView.HasVerticalScroller = true;
			scrollView.HasHorizontalScroller = false;
			scrollView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			scrollView.DocumentView = controller.SessionTable;

			// User interface wrapper
			ModalWindow window = new ModalWindow(scrollView, StringTable.SessionManagerTitle());

			List<MenuActionEntry> actions = new List<MenuActionEntry>
			{
				new MenuActionEntry
				{
					Label=StringTable.OpenActionLabel(),
					Callback=controller.OpenSelectedAsync
				},
				new MenuActionEntry
				{
					Label=StringTable.DeleteActionLabel(),
					Callback=controller.DeleteSelectedSessions
				},
				new MenuActionEntry
				{
					Label=StringTable.OpenTracesActionLabel(),
					Callback=controller.OpenSelectedTraces
				},
				new MenuActionEntry
				{
					Label=StringTable.RefreshActionLabel(),
					Callback=controller.RefreshMainWindow
				}
			};
			window.SetMenuItems(actions);

			// The controller is given the window after the menu is set up, so its callbacks can
			// reach it.
			controller.WindowController = window;

			// This continuation runs only when the load task faults, so a successful or cancelled
			// load skips it.
			controller.LoadSessionsAsync().ContinueWith((Task prevTask) =>
			{
				TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
				Ui.ExceptionReporter.Current.ShowException(prevTask.Exception, false, null, tcs, null);
				// Blocks this background continuation until the reporter completes tcs, so the UI
				// reset waits for the report.
				tcs.Task.Wait();
				// Loading failed and was reported, reload the UI
				controller.BeginInvokeOnMainThread(() =>
				{
					controller?.CancelLoading();
					controller?.RefreshMainWindow();
				});
			}, TaskContinuationOptions.OnlyOnFaulted);

			// Stop loading when the window is closed
			window.Closed += (object sender, EventArgs e) =>
			{
				// Ensures a load still in progress stops once the window is gone.
				controller.CancelLoading();
			};

			// Present
			window.ShowModal();
		}
	}
}
