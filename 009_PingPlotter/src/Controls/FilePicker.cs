/*
 * Wraps one NSOpenPanel that the constructor configures and both pick methods reuse; each method
 * only toggles multiple selection before running it. RunPanelAsync runs the panel modally on the
 * main thread and awaits the response through a TaskCompletionSource, so callers on any thread can
 * await it. A response of 0 throws OperationCanceledException. Otherwise the panel is closed and
 * the chosen URLs come back as file-system paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using AppShell;

namespace Controls {
	public class FilePicker {
		private NSOpenPanel panel;
		private string[] fileTypes;

		public FilePicker(string[] fileTypeExtensions, string title
			, bool chooseDirectories = false
			, bool chooseFiles = true
			, string directory = null) {

			fileTypes = fileTypeExtensions;

			panel = new NSOpenPanel {
				CanChooseDirectories = chooseDirectories,
				CanChooseFiles = chooseFiles,
				FloatingPanel = true,
				Title = title,
			};

			if (directory != null) {
				panel.Directory = directory;
			}
		}

		public async Task<string[]> PickFilesAsync() {
			panel.AllowsMultipleSelection = true;
			var a = await RunPanelAsync();
			return a;
		}

		public async Task<string> PickFileAsync() {
			panel.AllowsMultipleSelection = false;
			string[] a = await RunPanelAsync();
			return a[0];
		}

		/// <exception cref="OperationCanceledException"></exception>
		async Task<string[]> RunPanelAsync() {
			var completion = new TaskCompletionSource<nint>();
			AppDelegate.Instance().InvokeOnMainThread(() => {
				completion.TrySetResult(panel.RunModal(fileTypes));
			});

			var result = await completion.Task;

			if (result == 0) {
				throw new OperationCanceledException();
			}

			panel.PerformClose(AppDelegate.Instance());

			var a = panel.Urls;
			return a.Select(i => i.Path).ToArray();
		}
	}
}
