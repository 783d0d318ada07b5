/*
 * A fixed 300×20 view that hosts a determinate progress bar with a range of 0 to 100.
 */
using CoreGraphics;
using AppKit;

namespace Controls {
	public class ProgressView : NSView {
		private NSProgressIndicator indicator;

		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public ProgressView() {
			Frame = new CGRect(0, 0, 300, 20);
			indicator = new NSProgressIndicator { Indeterminate = false, MinValue = 0, MaxValue = 100};
			indicator.Frame = Frame;

			AddSubview(indicator);
		}

		public void SetProgress(float percent) {
			// Queues the update on the main thread, so load callbacks running on worker threads
			// can call this safely.
			BeginInvokeOnMainThread(() => {
				indicator.DoubleValue = percent;
			});
		}
	}
}
