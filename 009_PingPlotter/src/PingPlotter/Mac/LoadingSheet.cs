/*
 * Presents a modal progress sheet that holds either an indeterminate animated bar or a 0 to 100
 * bar with a percentage label above it. The static Show factory builds the content view, wraps it
 * in a SheetDialog with a single Cancel button and starts showing it straight away. It exposes the
 * button task and the dialog's cancellation source. Title and ProgressPercent only queue work onto
 * the main thread, so a background task can drive the sheet while it runs; both depend on the
 * dialog created at the end of the constructor.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.CompilerServices;

using AppKit;
using CoreGraphics;
using Foundation;

using LocalizationResources;
using Controls;

namespace PingPlotter.Mac
{
    using Strings = LocalizationResources.Strings;
    [Obfuscation(ApplyToMembers = true)]
    public class LoadingSheet
    {
        SheetDialog<bool> modal;
        /// <summary>
        /// Returns the dialog's own cancellation source rather than a separate one, so the caller
        /// observes or signals the same source the dialog holds.
        /// </summary>
        public CancellationTokenSource CancelToken
        {
            get
            {
                return modal.CancelSource;
            }
        }

        /// <summary>
        /// Holds the task returned by ShowAsync when the sheet is opened.
        /// </summary>
        public Task ButtonResultTask { get; private set; }

        class CustomView : NSView
        {
            /// <summary>
            /// Flipped coordinates put the origin at the top-left, so frames laid out in this view
            /// count y downward.
            /// </summary>
            public override bool IsFlipped
            {
                get
                {
                    return true;
                }
            }
        }

        public String Title
        {
            set
            {
                // Dispatched asynchronously to the main thread, where AppKit views must be
                // changed; the setter returns before the title actually changes.
                modal.SheetWindow.BeginInvokeOnMainThread(() =>
                {
                    modal.Title = value;
                    modal.ContentView.NeedsDisplay = true;
                });
            }
        }

		NSProgressIndicator progressView;
		ReadOnlyTextView2 percentLabel;
        /// <summary>
        /// Expects 0 to 100 in the determinate mode. The label shows Math.Round of the value, which
        /// rounds halves to even, so 42.6 shows 43 and 42.5 shows 42. The percent label is created
        /// only when the sheet is not spinning.
        /// </summary>
        public double ProgressPercent
        {
            set
            {
                progressView.BeginInvokeOnMainThread(() =>
                {
                    progressView.DoubleValue = value;
                });
                percentLabel.BeginInvokeOnMainThread(() =>
                {
					percentLabel.Value = Math.Round(value).ToString() + Strings.LoadingSheetPercentSignPostfix;
                    percentLabel.NeedsDisplay = true;
                });
            }
        }

        private LoadingSheet(bool spinning, String message, NSWindow parentWindow)
        {
            CustomView customView;

            if (spinning)
            {
                progressView = new NSProgressIndicator();
                progressView.Style = NSProgressIndicatorStyle.Bar;
                progressView.Indeterminate = true;
                progressView.MaxValue = 0;
                progressView.MinValue = 0;
                progressView.DoubleValue = 0;
                progressView.StartAnimation(progressView);
                progressView.SizeToFit();

                customView = new CustomView();
				customView.Frame = new CGRect(0, 0, 400, 60);
            }
            else
            {
                // The determinate bar spans 0 to 100, so ProgressPercent values map straight onto
                // it.
                progressView = new NSProgressIndicator(new CGRect(60, 0, 395, 20));
                progressView.MaxValue = 100;
                progressView.MinValue = 0;
                progressView.DoubleValue = 0;
                progressView.Style = NSProgressIndicatorStyle.Bar;
                progressView.Indeterminate = false;
                progressView.ControlSize = NSControlSize.Regular;
                progressView.StartAnimation(progressView);
                progressView.Bezeled = true;

				percentLabel = new ReadOnlyTextView2(Strings.LoadingSheetInitialPercentage);
				// Colours only the first two characters of the initial text.
				percentLabel.SetTextColor(NSColor.Text, new NSRange(0, 2));
                percentLabel.Frame = new CGRect(10, 0, 50, 20);
                
                customView = new CustomView();
				// The content is three bar-heights tall, which leaves room for the label above the
				// bar.
				customView.Frame = new CGRect(0, 0, 475, progressView.Frame.Height * 3);
                var labelCenterYConstraint = NSLayoutConstraint.Create(percentLabel, NSLayoutAttribute.Left, NSLayoutRelation.Equal,
	                                             customView, NSLayoutAttribute.Left, 1f, 10);
                customView.AddConstraint(labelCenterYConstraint);
				labelCenterYConstraint = NSLayoutConstraint.Create(percentLabel, NSLayoutAttribute.Right, NSLayoutRelation.Equal,
					customView, NSLayoutAttribute.Right, 1f, -10);
				customView.AddConstraint(labelCenterYConstraint);
                labelCenterYConstraint = NSLayoutConstraint.Create(percentLabel, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
	                                             customView, NSLayoutAttribute.Bottom, 1f, -30);
                customView.AddConstraint(labelCenterYConstraint);
                customView.AddSubview(percentLabel);
            }

            // Turning off autoresizing-mask translation lets the constraints below position the
            // bar: 10 points inside the left and right edges and 10 points above the bottom.
            progressView.TranslatesAutoresizingMaskIntoConstraints = false;
            var leftConstraint = NSLayoutConstraint.Create(progressView, NSLayoutAttribute.Left, NSLayoutRelation.Equal,
	                             customView, NSLayoutAttribute.Left, 1f, 10);
            customView.AddConstraint(leftConstraint);
            var rightConstraint = NSLayoutConstraint.Create(progressView, NSLayoutAttribute.Right, NSLayoutRelation.Equal,
	                              customView, NSLayoutAttribute.Right, 1f, -10);
            customView.AddConstraint(rightConstraint);
            var centerYConstraint = NSLayoutConstraint.Create(progressView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
	                                customView, NSLayoutAttribute.Bottom, 1f, -10);
            customView.AddConstraint(centerYConstraint);

            customView.AddSubview(progressView);


            modal = new SheetDialog<bool>(parentWindow, customView, message);
            ButtonResultTask = modal.ShowAsync("Cancel", true, Array.Empty<NamedValue<bool>>());
        }
        public static LoadingSheet Show(bool spinning, String message, NSWindow parentWindow = null)
        {
            return new LoadingSheet(spinning, message, parentWindow);
        }
    }
}
