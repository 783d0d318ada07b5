/*
 * Shows a determinate progress bar, 300 by 20 points, with values from 0 to 100.
 */
using AppKit;
using CoreGraphics;

namespace AlertLog.Views
{
	public class ProgressBarView : NSView
	{
		private NSProgressIndicator progressIndicator;

		public override bool IsFlipped => true;

		public ProgressBarView()
		{
			Frame = new CGRect(0, 0, 300, 20);

			progressIndicator = new NSProgressIndicator();
			progressIndicator.Indeterminate = false;
			progressIndicator.MinValue = 0;
			progressIndicator.MaxValue = 100;
			progressIndicator.Frame = this.Frame;
			this.AddSubview(progressIndicator);
		}

		public void SetProgress(float value)
		{
			// The update is queued onto the main thread, so callers on any thread can report
			// progress; the bar changes only after the queued block runs.
			base.BeginInvokeOnMainThread(delegate
			{
				progressIndicator.DoubleValue = value;
			});
		}
	}
}
