using System;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Runs tasks that nobody awaits.
    /// </summary>
    public static class ScanCommandRunner
    {
        /// <summary>Lets the task run; a fault goes to the handler.</summary>
        public static void A(Task task, Action<Exception> onFault)
        {
            FileWatch.TaskHelper.OnFault(task, onFault);
        }

        /// <summary>Starts the app at the bundle path again a moment after this one has quit, and quits; a failure goes to the
        /// handler.</summary>
        public static void RelaunchWithDelay(string bundlePath, Action<Exception> onFault)
        {
            try
            {
                new Foundation.NSTask
                {
                    LaunchPath = App.Platform.StringTable.GetString433(),
                    Arguments = new[] { App.Platform.StringTable.GetString434(), App.Platform.StringTable.GetString435() + bundlePath + App.Platform.StringTable.cY() }
                }.Launch();
                AppKit.NSApplication.SharedApplication.Terminate(null);
            }
            catch (Exception e)
            {
                onFault(e);
            }
        }

        /// <summary>Completes the source as the task completes.</summary>
        public static void A<T>(Task<T> task, TaskCompletionSource<T> completion)
        {
            task.ContinueWith(done =>
            {
                if (done.IsCanceled)
                    completion.TrySetCanceled();
                else if (done.IsFaulted)
                    completion.TrySetException(done.Exception.InnerExceptions);
                else
                    completion.TrySetResult(done.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
