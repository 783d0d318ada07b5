/*
 * Loads a sample file through the ping server on a background task while a progress sheet with a
 * cancel button is shown on the given window, then returns the collector registered under the ID
 * the load produces. The sheet's response and the load race through Task.WhenAny. If the sheet
 * answers first, the method throws OperationCanceledException; otherwise it ends the sheet and
 * looks up the collector.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using AppShell;
using Seldevel.Controller;
using Seldevel.Model;

namespace AlertLog.Views
{
    public static class CollectorLoader
    {
        public static async Task<ICollector> LoadCollector (  NSWindow window,
                                                               string filePath )
        {
            ProgressBarView progressView = new ProgressBarView ();

            var alert = NSAlert.WithMessage ( AppDelegate.BundleVersion () ,
                                              LocalizationResources.Strings.PP2FileLoadingCancelButton ,
                                              null ,
                                              null ,
                                              LocalizationResources.Strings.PPSampleFileLoading );
            alert.AccessoryView = progressView;
            alert.ShowsSuppressionButton = false;
            alert.AlertStyle = NSAlertStyle.Informational;
            // Wraps the sheet's completion callback in a task so it can be raced against the load;
            // TrySetResult ignores a second response instead of throwing.
            var cancel = new TaskCompletionSource<nint> ();
            Task<nint>     dialogTask = cancel.Task;
            alert.BeginSheetForResponse ( window , response => cancel.TrySetResult ( response ) );

            var   tokenSource = new System.Threading.CancellationTokenSource ();
            var   info        = AppDelegate.PingServer ().CreateProgressInfo ();
            // Progress reports for this loader ID drive the bar in the sheet's accessory view.
            info.ProgressChanged += args => progressView.SetProgress ( args.ProgressPercent );
            var loadTask = Task.Run ( () => AppDelegate.PingServer ().LoadPPSample ( filePath , info.LoaderID ) );

            if ( await Task.WhenAny ( dialogTask , loadTask ) == dialogTask )
            {
                //  The user clicked cancel.
                tokenSource.Cancel ();
                throw new System.OperationCanceledException ();
            }

            window.EndSheet ( alert.Window );

            // loadTask has already finished by this point, so this await returns at once and
            // rethrows any exception from LoadPPSample.
            var id        = await loadTask;
            var collector = AppDelegate.PingServer ().GetCollectorByID ( id );

            return collector;
        }
    }
}
