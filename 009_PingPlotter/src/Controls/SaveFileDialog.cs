/*
 * Wraps an NSSavePanel that accepts only the given extensions and starts with the given title and
 * file name.
 */
using System;
using AppKit;
using System.Threading.Tasks;
using Foundation;
using AppShell;

namespace Controls {
	public class SaveFileDialog {
		private NSSavePanel panel;

		protected NSSavePanel GetPanel() { return panel; }

		protected void SetPanel(NSSavePanel value) => panel = value;

		public SaveFileDialog(string title, string initialName, params string[] fileTypeExtensions) {
			SetPanel(new NSSavePanel());
			GetPanel().AllowedFileTypes = fileTypeExtensions;
			GetPanel().AllowsOtherFileTypes = false;
			GetPanel().Title = title;
			GetPanel().NameFieldStringValue = initialName;
		}

		public async Task<string> PickPathAsync() {
			var completion = new TaskCompletionSource<nint>();
			// RunModal is sent to the main thread and its response is awaited, so PickPathAsync
			// can be awaited from any thread.
			AppDelegate.Instance().InvokeOnMainThread(() => {
				completion.TrySetResult(GetPanel().RunModal());
			});

			var result = await completion.Task;
			// A response of 0 becomes OperationCanceledException.
			if (result == 0) {
				throw new OperationCanceledException();
			}

			return GetPanel().Url.Path;
		}
	}
}
