/*
 * Loads a PP2 file into the ping server while a sheet with a progress bar covers the window, then
 * returns the resulting collector. The sheet's button and the background load race through
 * Task.WhenAny. A button response throws OperationCanceledException. A finished load ends the
 * sheet and resolves the returned id to a collector. Progress events drive the bar through
 * ProgressView, which hands each update to the main thread.
 */
using System;
using AppKit;
using Seldevel.Controller;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using LocalizationResources;
using AppShell;
using r = LocalizationResources.Strings;

namespace Controls {
	public static class CollectorLoader {
		public static async Task<ICollector> LoadCollectorAsync(NSWindow window, string filePath) {
			var progress_window = new ProgressView();
			var taskSrcA = new TaskCompletionSource<nint>();
			var taskA = taskSrcA.Task;

			var alert = NSAlert.WithMessage(AppDelegate.BundleVersion(), r.PP2FileLoadingCancelButton, null, null, r.PP2FileLoading);
			alert.AccessoryView = progress_window;
			alert.ShowsSuppressionButton = false;
			alert.AlertStyle = NSAlertStyle.Informational;

			alert.BeginSheetForResponse(window, response => taskSrcA.TrySetResult(response));

			var cancellation_token_src = new CancellationTokenSource();

			var data = File.ReadAllBytes(filePath);

			var appuuid = AppDelegate.CurrentLicense().IsFreeMode() ? SystemInfoReport.GetHardwareUuid() : string.Empty;
			// When the license reports free mode, LoadPP2 gets a limit of 1000 entries; otherwise
			// it gets -1.
			var maxentries = AppDelegate.CurrentLicense().IsFreeMode() ? 1000 : -1;
			var progress = AppDelegate.PingServer().CreateProgressInfo();

			progress.ProgressChanged += (c) => {
				progress_window.SetProgress(c.ProgressPercent);
			};

			var b_task = Task.Run(() => AppDelegate.PingServer().LoadPP2(data, progress.LoaderID, maxentries, false, null, null));

			var completed_task = await Task.WhenAny(taskA, b_task);

			if (completed_task == taskA) {
				cancellation_token_src.Cancel();
				throw new OperationCanceledException();
			}

			window.EndSheet(alert.Window);

			var uuid = await b_task;
			var collector = AppDelegate.PingServer().GetCollectorByID(uuid);

			return collector;
		}
	}
}
